/*
 * Loads an email template from a folder named after its id under a shared templates root. It reads
 * the subject, plain-text body and HTML body from fixed file names, and every file in an images
 * subfolder as raw bytes. The root is resolved from application settings on first use and cached
 * for the process. Each instance reads its files eagerly in the constructor.
 */
namespace MEC.Configuration.Base
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;

    
    /// <summary>
    /// Class that represents an email template.
    /// </summary>
    [Serializable()]
    public class TemplateObj
    {
        private static string _templatesFolder;

        private static readonly string subjectFileMeme = "subject.txt";
        private static readonly string textFileMeme = "text.txt";
        private static readonly string htmlFileMeme = "html.txt";
        private static readonly string imagesDir = "img";
        private readonly string _templatePath;

        /// <summary>
        /// Gets Templates folder
        /// </summary>
        public static string TemplatesFolder
        {
            get
            {
                // The root is resolved only while the cache is empty. Every branch below assigns a
                // non-empty full path, so in practice this runs once.
                if (string.IsNullOrEmpty(_templatesFolder))
                {
                    string exePath;
                    // If the ProductPath setting is absent, GetFullPath throws and the current
                    // working directory is used instead.
                    try
                    {
                        exePath = Path.GetFullPath(ConfigurationManager.AppSettings["ProductPath"]);
                    }
                    catch (Exception)
                    {
                        exePath = Directory.GetCurrentDirectory();
                    }

                    // TemplatePath is used when it is set. Otherwise the root is "Templates" under
                    // the path found above.
                    try
                    {
                        _templatesFolder = Path.GetFullPath(ConfigurationManager.AppSettings["TemplatePath"]);
                    }
                    catch (Exception)
                    {
                        _templatesFolder = Path.Combine(exePath, "Templates");
                    }
                }

                return _templatesFolder;
            }
        }

        /// <summary>
        /// These paths need _templatePath, which is set only when the template folder exists.
        /// Otherwise Path.Combine throws on the null.
        /// </summary>
        public string SubjectFilePath => Path.Combine(_templatePath, subjectFileMeme);
        public string TextFilePath => Path.Combine(_templatePath, textFileMeme);
        public string HtmlFilePath => Path.Combine(_templatePath, htmlFileMeme);
        public string ImagesPath => Path.Combine(_templatePath, imagesDir);

        /// <summary>
        /// Create new Email template
        /// </summary>
        /// <param name="templateId"></param>
        public TemplateObj(string templateId)
        {
            // Name and Images are set before any check, so both are non-null even when the
            // template folder is absent.
            this.Name = templateId;
            this.Images = new Dictionary<string, byte[]>();

            string templatePath = Path.Combine(TemplatesFolder, templateId);
            // With no folder, the constructor returns early, leaving Subject, Text and HTML null
            // and Images empty.
            if (string.IsNullOrEmpty(templatePath) || !Directory.Exists(templatePath))
            {
                return;
            }

            _templatePath = templatePath;
            // Each file is optional; when one is absent, its property stays null.
            if (File.Exists(SubjectFilePath))
            {
                this.Subject = File.ReadAllText(SubjectFilePath);
            }

            if (File.Exists(TextFilePath))
            {
                this.Text = File.ReadAllText(TextFilePath);
            }

            if (File.Exists(HtmlFilePath))
            {
                this.HTML = File.ReadAllText(HtmlFilePath);
            }

            if (Directory.Exists(ImagesPath))
            {
                var dir = new DirectoryInfo(ImagesPath);
                // Only files directly inside the images folder are read. Each is loaded fully into
                // memory and keyed by its full path.
                IEnumerable<string> files = dir.GetFiles().Select(x => x.FullName);

                foreach (string file in files)
                {
                    this.Images[file] = File.ReadAllBytes(file);
                }
            }
        }

        /// <summary>
        /// Str representation of the template object.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Template subject - String value
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Template text - String value
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Template html - String value
        /// </summary>
        public string HTML { get; set; }

        /// <summary>
        /// Gets Template Images
        /// </summary>
        public Dictionary<string, byte[]> Images { get; protected set; }
    }
}
