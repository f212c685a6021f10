using System;
using System.Reflection;

namespace MEC
{
    /// <summary>
    /// Provides metadata information for the SMTP Relay Manager plugin
    /// </summary>
    public class SMTPRelayManagerInfo
    {
        /// <summary>
        /// Gets or sets the unique identifier for the plugin
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the plugin
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the plugin
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the version of the plugin
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the author of the plugin
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the type of the plugin
        /// </summary>
        public Type PluginType { get; set; }

        /// <summary>
        /// Gets or sets whether the plugin is an essential component
        /// </summary>
        public bool IsEssentialComponent { get; set; }

        /// <summary>
        /// Gets or sets whether the plugin is visible in the UI
        /// </summary>
        public bool IsUIVisible { get; set; }

        /// <summary>
        /// Gets or sets the path to the plugin's icon
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets whether the plugin is enabled by default
        /// </summary>
        public bool DefaultEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the plugin requires a service restart
        /// </summary>
        public bool RestartRequired { get; set; }

        /// <summary>
        /// Gets or sets the category of the plugin
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerInfo class
        /// </summary>
        public SMTPRelayManagerInfo()
        {
            System.Reflection.Assembly asm = Assembly.GetExecutingAssembly();

            this.Name = "SMTP Relay Manager";
            this.Description = "Manages the SMTP Relay service process";
            this.Version = asm.GetName().Version.ToString();
            this.Author = "Northwind Labs";
            this.PluginType = typeof(SMTPRelayManager);
            this.IsEssentialComponent = true;
            this.IsUIVisible = true;
            this.Icon = "smtp_relay_manager.ico";
            this.DefaultEnabled = true;
            this.RestartRequired = true;
            this.Category = "Network Management";

            // Fixed unique ID for this plugin
            this.Id = new Guid("F2E3A4D5-B6C7-48D9-A0E1-F2C3D4B5A6C7");
        }
    }
}
