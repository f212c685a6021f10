namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    /// <summary>
    /// Responsible for saving and loading instance to persistant storage
    /// </summary>
    public interface IPersistanceManager
    {
        /// <summary>
        /// Saves setting
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        void Save<T>(T instance);

        /// <summary>
        /// Loads a single shared setting
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Load<T>();
    }
}
