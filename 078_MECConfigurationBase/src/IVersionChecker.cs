using System;
using System.Net;

namespace MEC.Configuration.Base
{
    public interface IVersionChecker
    {
        WebProxy Proxy { get; set; }
        NetworkCredential Credentials { get; set; }
        Uri UpdatesUri { get; set; }
        /// <summary>
        /// Gets a list of all the released software.
        /// </summary>
        /// <returns></returns>
        MEData GetReleasedVersions();
        /// <summary>
        /// Gets the latest released software.
        /// </summary>
        /// <returns></returns>
        Release GetLatestRelease();

        /// <summary>
        /// Attemps to get the latest release
        /// </summary>
        /// <param name="release">Gets the latest release if operation was successful.</param>
        /// <returns>True if operation was successful. Otherwise false.</returns>
        Boolean TryGetLatestRelease(out Release release);

        /// <summary>
        /// Attempts to get the list of all releases
        /// </summary>
        /// <param name="data">Gets the list of all releases if operation was successful.</param>
        /// <returns>True if operation was successful. Otherwise false.</returns>
        Boolean TryGetReleasedVersions(out MEData data);
    }
}
