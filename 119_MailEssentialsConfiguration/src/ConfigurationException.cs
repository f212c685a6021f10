/*
 * Exception for configuration failures. Custom messages go through the static Create factory
 * because the message constructor is private; the parameterless constructor supplies a generic
 * text.
 */
using System;

namespace MailEssentials.Configuration
{
    public class ConfigurationException : Exception
    {
        private ConfigurationException(string message)
            : base(message)
        {
        }

        public ConfigurationException()
            : base("An unknown configuration exception occured")
        {
        }

        public static ConfigurationException Create(string message)
        {
            return new ConfigurationException(message);
        }
    }
}
