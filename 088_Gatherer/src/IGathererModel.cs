/*
 * Sets the contract each supported product must meet to take part in gathering. A controller can
 * keep only models whose IsInstalled returns true and add up GetNumberOfSteps to size a progress
 * bar. It passes customer details in through Info and calls SetLocalMode when logs should stay on
 * the machine. It then runs GatherLogs and reads Succeeded and LogPathLocation to learn the
 * outcome and where the files went. GetCultureCode reports the language the tool runs in.
 */
namespace Gatherer
{
    /// <summary>
    /// Exposes the base-set of facilities which an individual product must expose
    /// to register within the base gathering process.
    /// 
    /// A product model truly does the actual work with regard to gathering logs,
    /// from the Gather-Logs stage to Save-Info stage. 
    /// </summary>
    public interface IGathererModel
    {

        /// <summary>
        /// The CaseInfo of the CaseInfo tool should call this and pass its info back to the product.
        /// </summary>
        CustomerInfo Info { get; set; }

        /// <summary>
        /// Gets the amount of steps that the product plans on taking.
        /// </summary>
        /// <returns>Integer expressing the number of steps the progress bar will have in its time lineup.</returns>
        int GetNumberOfSteps();

        /// <summary>
        /// Determines whether the given product is installed.
        /// </summary>
        /// <returns>
        /// True or False
        /// </returns>
        bool IsInstalled();

        /// <summary>
        /// Clears the temporary log file location (prevents multiple default attachments for the submission UI.) Enables only local gathering of a product's settings.
        /// </summary>
        void SetLocalMode();

        /// <summary>
        /// The Primary meat-and-potatoes function
        /// in which the best case tool gathers the 
        /// a products logs and exports them to the default log
        /// file path of the Gatherer. Import data from log file to translate it to UI format.
        /// </summary>
        void GatherLogs();

        /// <summary>
        /// Returns the culture code which currently configures the Language in which the tool is operated.
        /// </summary>
        /// <returns></returns>
        string GetCultureCode();

        /// <summary>
        /// Signifies whether the gathering process 
        /// of a product gathered successfully
        /// </summary>
        bool Succeeded { get; }

        /// <summary>
        /// Specifies the log folder &amp; path location.
        /// </summary>
        string LogPathLocation
        {
            // Getter only: callers can learn where a product writes its logs but cannot redirect
            // them through this interface.
            get;
        }
    }
}
