namespace Torvatec.WebPart.Aeme.F.Class
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// Helferklasse zur Validierung von XML-Schemata nach XML-Schema-Definition.
    /// </summary>
    internal class AEXmlValidator
    {
        /// <summary>
        /// Array-Liste zum Speichern der Fehlermeldungen.
        /// </summary>
        private readonly ArrayList errors = new ArrayList();

        /// <summary>
        /// Schemaobjekt.
        /// </summary>
        private readonly string xmlSource;

        /// <summary>
        /// Eingabetyp.
        /// </summary>
        private readonly InputType type;

        /// <summary>
        /// Indikator für Gültigkeit.
        /// </summary>
        private bool bValid;

        /// <summary>
        /// Eigentlicher Konstruktor.
        /// </summary>
        /// <param name="xml">XML-String.</param>
        /// <param name="input">Eingabe-Typ.</param>
        internal AEXmlValidator(string xml, InputType input)
        {
            // The valid flag and error list belong to this instance, so validators running at the
            // same time keep their own results.
            this.bValid = true;
            this.xmlSource = xml;
            this.type = input;
        }

        /// <summary>
        /// Returns the error-list.
        /// </summary>
        /// <returns>List of errors to each xml-element.</returns>
        internal ArrayList GetErrors()
        {
            // Returns this instance's list, as its last Validate call left it.
            return errors;
        }

        /// <summary>
        /// Validierung des XML-Schemas.
        /// </summary>
        /// <returns>Schema valide.</returns>
        internal bool Validate()
        {
            // Reset before each run so a failure from an earlier run is not reported again.
            this.bValid = true;
            try
            {
                // Cleared here so the list holds only messages from this run.
                errors.Clear();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Schema errors go to the callback and do not stop reading; each one adds a
                // message.
                settings.ValidationEventHandler += new ValidationEventHandler(this.ValidationCallBack);

                // File input reads from a path or URL using the process's default credentials for
                // remote fetches.
                if (this.type == InputType.File)
                {
                    var urlResolver = new XmlUrlResolver();
                    urlResolver.Credentials = CredentialCache.DefaultCredentials;

                    settings.XmlResolver = urlResolver;

                    // Read XML
                    using (XmlReader reader = XmlReader.Create(this.xmlSource, settings))
                    {
                        // Reading to the end is what triggers validation; the nodes themselves are
                        // not used.
                        while (reader.Read())
                        {
                        }
                    }
                }
                else if (this.type == InputType.String)
                {
                    // String input is encoded as UTF-8 bytes before reading.
                    byte[] xmlBufferInBytes = Encoding.UTF8.GetBytes(this.xmlSource);

                    using (var msInput = new MemoryStream(xmlBufferInBytes))
                    {
                        XmlReader reader = XmlReader.Create(msInput, settings);

                        // Same full read as the file case to run every validation check.
                        while (reader.Read())
                        {
                        }
                    }
                }
            }
            catch (Exception xmlEx)
            {
                // Errors that stop reading, such as malformed XML or an unreachable file, are also
                // recorded as messages.
                bValid = false;
                errors.Add(xmlEx.Message);
            }

            // True only if no callback fired and no exception occurred.
            return bValid;
        }

        /// <summary>
        /// Callback-Funktion für das Fehler-Handling.
        /// </summary>
        /// <param name="sender">Aufrufer-Objekt.</param>
        /// <param name="args">Fehler-Objekt.</param>
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            // Each schema error marks the result invalid and records its message.
            bValid = false;
            errors.Add(args.Message);
        }

        /// <summary>
        /// Eingabe-Typen.
        /// </summary>
        internal enum InputType
        {
            /// <summary>
            /// XML-Datei.
            /// </summary>
            File,

            /// <summary>
            /// XML-String.
            /// </summary>
            String,
        }
    }
}
