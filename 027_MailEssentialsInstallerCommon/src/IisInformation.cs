/*
 * Defines the IIS version contract and an initializable class that exposes the version through a
 * privately settable property.
 */
using System;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Common
{
    public interface IIisInformation
    {
        Version Version { get; }
    }
    public class IisInformation : IIisInformation, IInitializable
    {
        public void Initialize()
        {
        }

        public Version Version { get; private set; }
    }
}
