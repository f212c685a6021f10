using System;
using System.IO;
using TroubleShooter.Core.Models;

namespace TroubleShooter.Core.Models
{
    /// <summary>
    /// Describes a diagnostic action to run
    /// </summary>
    [Serializable]
    public class Action : ModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Action"/> class (read from tsConfig.xml).
        /// </summary>
        public Action()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Action"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public Action(Action action)
        {
            Name = action.Name;
            File = action.File;
            IsEnabled = action.IsEnabled;
            Arguments = action.Arguments;
            Status = TASK_STATUS.Idle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Action"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public Action(System.Xml.XmlElement action)
        {
            Name = action.GetAttribute("Name");
            File = action.GetAttribute("File");
            Arguments = action.GetAttribute("Arguments");
            IsEnabled = Convert.ToBoolean(action.GetAttribute("IsEnabled"));
            Status = TASK_STATUS.Idle;
        }

        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        /// <value>
        /// The arguments.
        /// </value>
        public string Arguments { get; set; }
    }
}
