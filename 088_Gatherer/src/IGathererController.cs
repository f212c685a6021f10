/*
 * Defines what screens may ask of the central controller and ties the other contracts together.
 * Views reach it through IEnhancedView.Controller, and it returns product models as
 * IGathererModel. The members follow a run of the tool: StartForm picks the first form from
 * command-line arguments, StartLegalView and AcceptLegalAgreement cover the terms screen,
 * GetInstalledProducts supplies products, Submit takes the filled-in CustomerInfo, and
 * SetStatusText and UpdateProgressBar report progress. SetStatusText takes a resource name plus
 * params arguments, the same shape as TranslatedText entries with {0} placeholders. Culture code
 * and language name travel as separate strings through the language members.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Gatherer
{
    /// <summary>
    /// Exposes the methods and properties needed for the view to receive responses from the main use case (GatherLogs)
    /// </summary>
    public interface IGathererController
    {
        /// <summary>
        /// The CaseLanguage property holds the name of the LANDETRO case language having been selected, or an empty string if a selection has not been made.
        /// </summary>
        string CaseLanguage
        {
            // Only a getter is declared, so a view can read the selected language name. The
            // interface's only way for a view to change it is ChangeLocalizationLanguage.
            get;
        }

        /// <summary>
        /// Submits the Customer Info to the best case
        /// management interface
        /// </summary>
        /// <param name="customerinfo">The customer save_info</param>
        void Submit(CustomerInfo customerinfo);

        /// <summary>
        /// Sets the status text to the specified product installation.
        /// </summary>
        /// <param name="ResourceStringName">Name of resource string identifying the status text message.</param>
        /// <param name="args">The arguments for establishing the message text given a resource name.</param>
        void SetStatusText(string ResourceStringName, params object[] args);

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        void UpdateProgressBar();

        /// <summary>
        /// The one member without a summary. It takes and returns nothing, so the interface itself
        /// defines no result for accepting the terms.
        /// </summary>
        void AcceptLegalAgreement();

        /// <summary>
        /// Gets/Sets the  LANDETRO products which
        /// are installed on the local machine
        /// </summary>
        /// <returns>
        /// The products the user can report on within the Submission UI.
        /// </returns>
        List<IGathererModel> GetInstalledProducts();

        /// <summary>
        /// Registers which view is active and sets the currently used form for presenting form messages.
        /// </summary>
        void ViewShown();

        /// <summary>
        /// Changes the language based upon the selected language changed within the submission view.
        /// </summary>
        /// <param name="localizationCode">Code of the culture.</param>
        /// <param name="languageName">Name of the language.</param>
        void ChangeLocalizationLanguage(string localizationCode, string languageName);

        /// <summary>
        /// Returns the string representation of CultureCode
        /// that will be utilized by the application, prior
        /// to resource initialization.
        /// </summary>
        /// <returns>The starting culture code.</returns>
        string GetStartingCultureCode();

        /// <summary>
        /// Executes the splash screen &amp; 
        /// Determines the way in which the Application should be run, based upon
        /// user assigned arguments (command line)
        /// 
        /// /launch will launch the local form or does not require
        /// network authentication from the user
        /// 					
        /// </summary>
        /// <returns>The Form that starts the Application, dependent upon arguments supplied</returns>
        Form StartForm();

        /// <summary>
        /// Starts the legal view.
        /// </summary>
        void StartLegalView();

        /// <summary>
        /// Confirms if the current user has write permissions.
        /// </summary>
        /// <returns>False if the user has no write access</returns>
        bool ConfirmWritePermissions();

        /// <summary>
        /// Confirms if the current user has write permissions on the given path
        /// </summary>
        /// <returns>False if the user has no write access</returns>
        bool ConfirmWritePermissions(string path);
    } //IGathererController
}
