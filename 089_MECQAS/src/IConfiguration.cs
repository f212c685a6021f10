/*
 * Defines a string-keyed settings lookup; Configuration implements it by reading AppSettings.
 */
using System;

namespace MEC.QAS
{
    public interface IConfiguration
    {
        /// <summary>
        /// Configuration returns null when the key is absent from AppSettings.
        /// </summary>
        string GetSetting(String key);
    }
}
