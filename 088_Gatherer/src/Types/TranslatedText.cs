/*
 * Builds one process-wide table of user-facing texts. Each text is found by a short string key and
 * holds one translation per screen language. The static constructor fills the table once by adding
 * one LocalizationString per key. Its six constructor arguments are positional, in the order
 * English, German, French, Spanish, Dutch, Italian, as the first entries mark. Entries are grouped
 * by where they appear: progress steps, finish messages, self-update steps, the legal screen, and
 * the submission form with its validation messages. A few texts carry {0} or {1} placeholders,
 * which the code that shows them must fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gatherer.Types
{
    /// <summary>
    /// Static, so every form and model in the process shares the same table. The class has no
    /// instance state and offers no way to build a second, differently filled table.
    /// </summary>
    public static class TranslatedText
    {
        //GUI definitions         
        //Using proper character string

        public static Dictionary<string, LocalizationString> LocalizedStrings;

        /// <summary>
        /// The runtime runs this constructor once, before the first access to LocalizedStrings, and
        /// serialises that run across threads. If any Add below throws, the type fails to
        /// initialise and every later access raises TypeInitializationException, so all localized
        /// texts become unreachable at once.
        /// </summary>
        static TranslatedText()
        {
            // Created with the default comparer, so keys are case-sensitive and must match the
            // callers' spelling exactly, e.g. "gatherIPConfig" or "OK". Dictionary.Add throws
            // ArgumentException for a key already present, so a repeated key here breaks type
            // initialisation instead of replacing the earlier text. Reading a key that was never
            // added through the indexer throws KeyNotFoundException.
            LocalizedStrings = new Dictionary<string, LocalizationString>();

            //Steps for Gatherer progressview

            LocalizedStrings.Add("compressingFiles", new LocalizationString("Compressing Files.", //English
                                                                            "Komprimiere Dateien.", //German
                                                                            "Compression des fichiers.", //French
                                                                            "Comprimiendo archivos.", // Spanish
                                                                            "Bestanden te comprimeren.", //Dutch
                                                                            "Archivi il file.")); //Italian

            // A plain status sentence with no placeholders, so it needs no format arguments. Only
            // position decides the language: the fifth argument is Dutch whether or not a trailing
            // comment says so, and the unlabelled English, German, French, Spanish and Italian
            // slots follow the same order.
            LocalizedStrings.Add("gatherDrivers", new LocalizationString("Gathering Installed Drivers.",
                                                                            "Erfasse installierte Treiber.",
                                                                            "Collection des pilotes installés.",
                                                                            "Recopilando  los controladores instalados.",
                                                                            "Verzamelen van geïnstalleerde stuurprogramma's.", //Dutch
                                                                            "Raccogliendo Drivers installati."));

            // Texts are stored verbatim, and nothing compares the six versions of an entry. A
            // translation may be longer or shorter than the English one; here only the English
            // text mentions that the step can take a while.
            LocalizedStrings.Add("gatherEventLogs", new LocalizationString("Gathering EventLogs. This might take a while!",
                                                                            "Erfasse Ereignislogs.",
                                                                            "Collection des événements.",
                                                                            "Recopilando los registro de eventos.",
                                                                            "Verzamelen van Event Logs.", //Dutch
                                                                            "Raccogliendo EventLogs."));

            // The shared "gather" prefix on progress-step keys means nothing to the dictionary.
            // Each key is matched as a whole string, so renaming one key affects only the callers
            // that use that exact key.
            LocalizedStrings.Add("gatherFiles", new LocalizationString("Gathering Files.",
                                                                            "Erfasse Dateien.",
                                                                            "Collection des fichiers.",
                                                                            "Recopilando los archivos.",
                                                                            "Verzamelen van bestanden.", //Dutch
                                                                            "Manda i file"));

            // Accented letters here and in many other entries are ordinary characters in C#
            // literals. The source file must be saved in an encoding that keeps them, or the
            // compiled texts change.
            LocalizedStrings.Add("gatherFolders", new LocalizationString("Gathering Folders.",
                                                                            "Erfasse Verzeichnisse.",
                                                                            "Collection des dossiers.",
                                                                            "Recopilando las carpetas.",
                                                                            "Verzamelen van mappen.", //Dutch
                                                                            "Raccogliendo Cartelle."));

            // The French text uses a typographic apostrophe. Any apostrophe is legal inside a C#
            // double-quoted literal without escaping; only a straight double quote or a backslash
            // needs one.
            LocalizedStrings.Add("gatherInstallDirectory", new LocalizationString("Gathering Install Files.",
                                                                            "Erfasse Installationsdateien.",
                                                                            "Collection des fichiers d’installation.",
                                                                            "Recopilando los archivos de instalación.",
                                                                            "Verzamelen van installatiebestanden.", //Dutch
                                                                            "Raccogliendo files di installazione."));
            // No blank line separates this entry from the previous one, but layout has no effect
            // here. Each Add is independent, and a Dictionary's enumeration order is not something
            // callers should rely on.
            LocalizedStrings.Add("gatherIPConfig", new LocalizationString("Dumping IPCONFIG.",
                                                                            "Erstelle IPCONFIG-Auszug.",
                                                                            "Résultat de IPCONFIG.",
                                                                            "Arrojando IPCONFIG.",
                                                                            "Het storten IPCONFIG.", //Dutch
                                                                            "Scaricando IPCONFIG."));
            // Every Add passes exactly six strings. Removing or inserting one would either fail to
            // compile, if no constructor overload fits, or shift every later language into the
            // wrong slot.
            LocalizedStrings.Add("gatherMSINFO", new LocalizationString("Gathering MSINFO. This might take a while!",
                                                                            "Erfasse MSINFO.",
                                                                            "Collection de MSINFO.",
                                                                            "Recopilando MSINFO.",
                                                                            "Verzamelen van MSINFO.", //Dutch
                                                                            "Raccogliendo MSINFO."));

            // The table holds one key per progress step but records no order among the steps. The
            // order in which these texts appear is decided entirely by the code that shows them.
            LocalizedStrings.Add("gatherRegistry", new LocalizationString("Dumping Registry Files.",
                                                                            "Erstelle  Registry-Auszug.",
                                                                            "Collection de la base des régistres.",
                                                                            "Arrojando Archivo de Registro.",
                                                                            "Het storten registerbestanden.", //Dutch
                                                                            "Scaricando file di Registry."));
            // Follows the same pattern as the other progress steps: a complete sentence in each
            // language, with no placeholder to fill.
            LocalizedStrings.Add("gatherServices", new LocalizationString("Gathering Services.",
                                                                            "Erfasse Dienste.",
                                                                            "Collection des services.",
                                                                            "Recopilando Servicios.",
                                                                            "Verzamelen Services.", //Dutch
                                                                            "Raccogliendo Servizzi."));
            // Holds two composite-format placeholders in every language: {0} for the megabytes
            // already sent and {1} for the total. Filled with String.Format and the values 12 and
            // 40, the English text becomes "Uploading 12 of 40 Megabytes." With fewer than two
            // arguments String.Format throws FormatException. A literal brace added to any
            // translation would have to be doubled.
            LocalizedStrings.Add("uploadFiles", new LocalizationString("Uploading {0} of {1} Megabytes.",
                                                                            "Lade {0} von insgesamt {1} Megabytes hoch.",
                                                                            "Téléchargement {0} de {1} méga-octets.",
                                                                            "Subiendo {0} de {1} Megabytes",
                                                                            "Het uploaden {0} van {1} Megabytes.", //Dutch
                                                                            "Caricando {0} di {1} Megabytes."));
            // The key is used exactly as written. The six texts each name a database in their own
            // language, so a change of that wording means editing all six literals separately.
            LocalizedStrings.Add("gatherVBdata", new LocalizationString("Gathering Data from ZENVIVIO Business Database.",
                                                                            "Erfasse Daten aus der ZENVIVIO Business Datenbank.",
                                                                            "Collection des données de ZENVIVIO Business Database.",
                                                                            "Recopilando data de la base de datos de ZENVIVIO Business.",
                                                                            "Verzamelen gegevens van ZENVIVIO Zakelijke database.", //Dutch
                                                                            "Raccogliendo data dal database di ZENVIVIO Business."));

            //Finished Strings
            LocalizedStrings.Add("successfullyOpenedCase", new LocalizationString("Your case has successfully been opened. You will receive an email with further details within one hour.", //English
                                        "Ihr Fall wurde erfolgreich geoeffnet, Sie werden weitere Information hierzu innerhalb der naechsten Stunde per E-Mail  erhalten.", //German
                                        "Votre ticket a été ouvert avec succès. Vous recevrez un courriel avec les détails complémentaires dans une heure.",  //French
                                        "Su caso ha sido abierto exitosamente. Usted recibirá un correo electrónico con mas detalles durante la próxima hora.", //Spanish
                                        "Uw zaak met succes is geopend. U ontvangt een e-mail met verdere details binnen een uur.", //Dutch
                                        "La sua chiamata é stata aperta. Ricevera un e-mail con ulteriore dettagli entro un ora.")); //Italian

            // Failure message for the upload stage. Every language tells the user to retry and, if
            // the failure persists, to phone support. It has no placeholders, so no error detail
            // is inserted into it.
            LocalizedStrings.Add("uploadError", new LocalizationString("Error uploading logs. Please try submit again. If this problem persists, contact Technical Support via phone.",
                                        "Fehler beim Hochladen der Logs, bitte versuchen Sie es nochmals. Sollte das Problem weiterhin bestehen, nehmen Sie bitte telefonisch Kontakt mit dem Technischen Support auf.",
                                        "Erreur de chargement. S'il vous plaît essayez de soumettre à nouveau. Si ce problème persiste, contactez le support technique par téléphone.",
                                        "Hubo problemas subiendo los registros de eventos.. Favor de intentarlo de nuevo. Si el problema persiste, comuníquese telefónicamente con Ayuda Técnica.",
                                        "Fout met uploaden van logs. Probeer indienen van het opnieuw. Als dit probleem zich blijft voordoen, contact op met technische ondersteuning via telefoon.", //Dutch
                                        "Errore durante il caricamento dei logs. Cordialmente sottometta di nuovo i file. Se il problema rimane, contatti il Supporto Tecnico tramite telefono."));
            // Shortest of the finish-stage texts, with no placeholder; it stands alone as the
            // final status.
            LocalizedStrings.Add("finished", new LocalizationString("Finished.",
                                                                    "Beendet.",
                                                                    "Terminé.",
                                                                    "Terminado.",
                                                                    "Klaar.", //Dutch
                                                                    "Scaricamento completato."));

            //Download Termination Tasks Strings
            LocalizedStrings.Add("downloadingNewVersion", new LocalizationString("Attempting to download new version.",
                                                                    "Versuche, die neue Version herunterzuladen.",
                                                                    "Téléchargement de la dernière version.",
                                                                    "Intentando bajar una nueva versión.",
                                                                    "Downloaden van nieuwe versie", //Attempting to download new version
                                                                    "Scaricando nuova versione."));
            // Second self-update step, shown after the download text in the same group. It is a
            // plain sentence with no arguments.
            LocalizedStrings.Add("relaunching", new LocalizationString("Relaunching new version of application.",
                                                                    "Starte die neue Version der Anwendung.",
                                                                    "Rélancer la nouvelle version de l’application.",
                                                                    "Reabriendo la nueva versión de la aplicación.",
                                                                    "lancering van die nieuwe versie van de applicatie.",
                                                                    "Rilanciando la nuova versione del applicazione."));

            //Legal View Strings
            LocalizedStrings.Add("legalAgreement1", new LocalizationString("This application is used by LANDETRO Technical Support to provide detailed technical information from your local machine as well as your IP address, which will be used in the resolution and troubleshooting of your issue. " + //English
                                        "It will record this information and send it to LANDETRO Software if you approve its transmission. " +
                                        "This information will be solely used by LANDETRO Technical Support to provide support service to you. " +
                                        "If you agree with these terms please click on the “Accept” button below. If you do not agree, please click on the “Decline” button to exit the program and we will continue to provide support via telephone and email.",
                                        "Diese Anwendung wird vom LANDETRO Technischen Support verwendet, um detaillierte technische Informationen von Ihrer lokalen Maschine sowie  Ihre IP-Adresse zu ermitteln, welche  zur Loesung und Fehlerbehebung Ihres Problems verwendet werden. Diese  Informationen werden gespeichert und  an LANDETROSoftware,uebermittelt, sofern Sie diese Übertragung genehmigen. " + //German
                                        "\nDie Informationen werden ausschliesslich vom LANDETRO Technischen Support verwendet, um Ihnen technische Unterstuetzung zu geben. " +
                                        "Falls Sie mit diesen Bedingungen einverstanden sind,  klicken Sie bitte auf den \"akzeptieren\" Knopf unten, sollten Sie nicht damit einverstanden sein, klicken Sie bitte auf den “ablehnen” Knopf, um das Programm zu beenden, wir werden dann den technischen Support per E-Mail und Telefon weiterfuehren.",
                                        "Cette application est utilisée par le  support technique de LANDETRO pour fournir des informations techniques détaillées à partir de votre ordinateur local ainsi que votre adresse IP, qui seront  utilisées dans la résolution et investigation de votre problème. " + //French
                                        "Elle va enregistrer ces informations et les envoyer à LANDETRO Software seulement  si vous autorisez la transmission. Ces information seront t utilisées  uniquement par le support technique de LANDETRO pour  vous fournir un service de support. Si vous êtes d'accord avec ces termes veuillez  cliquer sur le bouton \"Accept\"  ci-dessous. Si vous n'êtes pas d'accord, veuillez cliquer sur le bouton \"Decline\" pour quitter le programme et nous allons continuer à fournir un support par téléphone et par e-mail.",
                                        "Esta aplicación es utilizada por el servicio técnico de LANDETRO para recopilar información técnica detallada de su máquina local y su dirección IP. Esta información sera utilizada en la resolución y studio de su problema. " + //Spanish
                                        "La aplicación grabará esta información y la enviará a LANDETRO Software si usted aprueba esta transmisión. Esta información sera utilizada exclusivamente por el soporte técnico de LANDETRO para proporcionarle el servicio de soporte. Si usted acepta estos términos por favour haga click en el botón “Accept” bajo este texto. Si no acepta, por favor haga click en el botón “Decline” para salir del programa y continuaremos proporcionando soporte via teléfono y email.",
                                        "De applicatie wordt gebruikt door LANDETRO Technische Support om gedetailleerde technische informatie te leveren van uw lokale computers alsmede ook uw IP adres, die gebruikt wordt voor het oplossen en troubleshooten van uw probleem. Het zal deze informatie vastleggen en naar LANDETRO Software sturen wanneer u daar toestemming voor geeft. Deze informatie zal alleen door LANDETRO Technische Support gebruikt worden om om u suppport te leveren. Wanneer u akkoord gaat met deze voorwaarden klikt u dan alstublief op de “accept” knop hieronder. Wanneer u niet akkoord gaat, klikt u dan alstublieft op de “decline” knop om het programma te verlaten en dan zullen wij u ondersteuning blijven leveren via telefoon en email. ", //Dutch //nieuwe string
                                        "Questa applicazione é usata dal Supporto Tecnico di LANDETRO per fornire informazione tecnica dettagliata dalla vostra maccina e anche il Vostro indirizzo IP, che saranno usati nella risoluzione di questo problema. Esso registrera questa informazione e la mandera a LANDETRO Software se Voi approverete questa trasmissione. Questa informazione sara usata solamente dal Supporto Tecnico di LANDETRO per fornirvi un servizzio di supporto. Se accettate questi termini cordialmente cliccate su \"Accetto\" qui sotto. Se non accettate questi termini, cordialmente cliccate su \"Non accetto\" per chiudere l'applicativo e continueremo a fornire supporto tramite telefono e e-mail."));

            // Field labels in this table, such as this one and caseNumber, company and phone,
            // carry their own trailing colon. Nothing in this class adds punctuation.
            LocalizedStrings.Add("language", new LocalizationString("Language:", //English
                                                                        "Sprache:", //German
                                                                        "Languar:", //French
                                                                        "Lengua:", //Spanish
                                                                        "Taal:", //Dutch
                                                                        "Lingua:")); //Italian

            // Accept button caption for the legal screen. The legalAgreement1 text names the
            // buttons inside its own quotes. Those quoted names and these captions are separate
            // literals, so a new caption means editing both entries in every language.
            LocalizedStrings.Add("agree", new LocalizationString("Accept",
                                                                    "Zustimmen",
                                                                    "Accepter",
                                                                    "Aceptar",
                                                                    "Toestemmen", //Dutch
                                                                    "Accetto"));

            // Decline caption. As with agree, the legal text names this button separately in each
            // language.
            LocalizedStrings.Add("disagree", new LocalizationString("Decline",
                                                                    "Ablehnen",
                                                                    "Pas d'accord",
                                                                    "No Aceptar",
                                                                    "Verschillen", //Dutch
                                                                    "No Accetto"));

            // Generic cancel caption. It is separate from disagree even though some languages use
            // similar words, so each can be changed without touching the other.
            LocalizedStrings.Add("cancel", new LocalizationString("Cancel",
                                                                    "Abbrechen",
                                                                    "Annuler",
                                                                    "Cancelar",
                                                                    "Annuleren",
                                                                    "Annulla"));

            LocalizedStrings.Add("submitting", new LocalizationString("Submitting",
                                                                    "Submitting",
                                                                    "FRENCH",
                                                                    "Submitting",
                                                                    "Verzamel de logs", //Dutch
                                                                    "Inviando"));

            // Label for the case-number field. The expected pattern is spelled out in
            // caseNumberFormat and enterValidCaseNumber, not here.
            LocalizedStrings.Add("caseNumber", new LocalizationString("Case Number:",
                                                                        "Fall-Nummer:",
                                                                        "Numéro du ticket:",
                                                                        "Número de Caso:",
                                                                        "Case Nummer:", //Dutch
                                                                        "Numero della Chiamata:"));

            // Optional field label. Unlike email and lastName, it carries no asterisk.
            LocalizedStrings.Add("company", new LocalizationString("Company:",
                                                                        "Firma:",
                                                                        "Companie:",
                                                                        "Compañía:",
                                                                        "Bedrijf:", //Dutch
                                                                        "Azienda:"));

            // Text for the choice that keeps gathered logs on the machine instead of uploading
            // them. It reads together with logsCollectedNotSent, which tells the user where the
            // kept files are.
            LocalizedStrings.Add("doNotSend", new LocalizationString("Do not Upload files",
                                                                        "No Information senden",
                                                                        "Ne pas envoyer au support",
                                                                        "No Envié a Grupo de Apoyo",
                                                                        "Upload Geen Bestanden", //Dutch
                                                                        "Non caricare i file"));

            // The asterisk is part of the stored text and marks a required field, so dropping the
            // requirement means editing all six literals. enterValidEmail holds the matching
            // error, and IGathererView.FocusEmail moves the cursor to this field.
            LocalizedStrings.Add("email", new LocalizationString("Email*:",
                                                                        "E-Mail-Adresse*:",
                                                                        "Adresse e-mail*:",
                                                                        "Correo Electrónico*:",
                                                                        "Email*:", //Dutch
                                                                        "E-mail*:"));

            // One of two case choices, paired with newCase. Both texts describe the choice in full
            // rather than as a short label.
            LocalizedStrings.Add("existingCase", new LocalizationString("There is an existing support case",
                                                                        "Bestehender Fall",
                                                                        "Il y a un ticket de support déjà ouvert",
                                                                        "Ya existe un caso de soporte",
                                                                        "Er is een bestaand Support verzoek:", //Dutch
                                                                        "Chiamata gia Aperta"));

            // No asterisk, unlike lastName, so the label shows this field as optional.
            LocalizedStrings.Add("firstName", new LocalizationString("First Name:",
                                                                        "Vorname:",
                                                                        "Prénom:",
                                                                        "Nombre:",
                                                                        "Voornaam:", //Dutch
                                                                        "Nome:"));

            // Required field, marked by the asterisk in each language. enterLastName is the
            // matching prompt, and IGathererView.FocusLastName moves the cursor here.
            LocalizedStrings.Add("lastName", new LocalizationString("Last Name*:",
                                                                        "Nachname*:",
                                                                        "Nom*:",
                                                                        "Apellido*:",
                                                                        "Achternaam*:", //Dutch
                                                                        "Cognome*:"));

            // Counterpart of existingCase. It pairs with successfullyOpenedCase, the message shown
            // once a new case is opened.
            LocalizedStrings.Add("newCase", new LocalizationString("New Case",
                                                                        "Neuer Fall",
                                                                        "Ceci est un nouveau ticket de support",
                                                                        "Este es un nuevo caso de soporte",
                                                                        "Dit is een nieuw support verzoek", //Dutch
                                                                        "Nuova Chiamata"));

            // Plain optional label ending in a colon, with no asterisk.
            LocalizedStrings.Add("phone", new LocalizationString("Phone:",
                                                                        "Telefon:",
                                                                        "Téléphone:",
                                                                        "Telefono:",
                                                                        "Telefoonnummer:", //Dutch
                                                                        "Numero di Telefono:"));

            // Label for the free-text description. enterProblemDescription is its prompt, and
            // IGathererView.EnableProblem can enable or disable the field.
            LocalizedStrings.Add("problem", new LocalizationString("Problem:",
                                                                        "Problem:",
                                                                        "Incident:",
                                                                        "Problema:",
                                                                        "Probleem:", //Dutch
                                                                        "Problema:"));

            // Caption for the action that starts gathering. Each slot is free text, so the six
            // captions need not be literal translations of one another.
            LocalizedStrings.Add("sendInfo", new LocalizationString("Gather Logs",
                                                                        "Information senden",
                                                                        "Envoi des fichiers",
                                                                        "Enviar ficheros",
                                                                        "Verstuur Bestanden", //Dutch
                                                                        "OK"));

            // Each language here is a single literal. legalAgreement1, by contrast, joins several
            // literals per language with +, which the compiler concatenates at build time. Each of
            // those pieces must keep its trailing space, or the sentences run together.
            LocalizedStrings.Add("legalAgreement2", new LocalizationString("Neither LANDETRO Software nor any of its employees or vendors shall be liable for any damages caused by the software or GFIs access to your computer while using the software, including but not limited to indirect, incidental, special or consequential damages, or damages for loss of profits, loss of savings, revenue, data, incurred by customers or any third party, even if developer has been advised of the possibility of such damages. In cases where state or country law does not allow such limitation the liability shall in any case be limited to the price paid for the license. LANDETRO Software and its vendors and licensors make no warranties of any kind with regard to the technical support services.",
                                                                        "Die Firma LANDETRO Software, ihre Mitarbeiter oder ihre Partner uebernehmen keinerlei Haftung für Datenverluste, oder Schaeden auf Ihrem Computer,die im Rahmen einer Fernwartung erfolgen. Der Ersatz von Folgeschäden und Vermögensschäden, nicht erzielten Erträgen, Zinsverlusten und von Schäden aus Ansprüchen Dritter gegen den Lizenznehmer ist in jedem Fall ausgeschlossen., selbst wenn der Lizenzgeber auf die Moeglichkeit solcher Schaeden hingewiesen wurde. Im Faellen, in denen Staats- oder Landesrecht solche Einschraenkungen nicht zulaesst, ist die Haftung beschraenkt auf die Hoehe des bezahlten Lizenzpreises. LANDETRO Software, seine Partner oder Lizenzgeber geben keinerlei Garantien fuer die erbrachten  technischen Support-Dienstleistungen.",
                                                                        "Ni LANDETRO Software, ni aucun de ses employés ou les revendeurs  ne peuvent être tenus responsables des dommages causés par  l'accès du  logiciel ou ceux de  LANDETRO  à votre ordinateur pendant l'utilisation du logiciel, y compris mais non limité aux  indirects, fortuits, exceptionnels  ou consécutifs à des dommages, ou dommages pour perte de bénéfices,  perte de l'épargne, des revenus, des données, encourus par les clients ou un tiers, même si le développeur a été avisé de la possibilité de tels dommages. Dans les cas où la loi de l'état ou du pays ne permettent pas une telle limitation, la responsabilité doit être limitée dans n’importe quel cas au prix payé pour la licence. LANDETRO Software et ses revendeurs  et  fournisseurs des licences ne donnent  aucune garantie en ce qui concerne les services de support  technique.",
                                                                        "LANDETRO Software y cualquiera de sus empleados o revendedores, no se responsabilizan de daños causados por el software o por el acceso de LANDETRO a su máquina mientras se utiliza el programa, incluyendo pero no limitado a daño indirecto, accidental, especial o como consecuencia del uso del programa, asi como no se responsabilizan de perdidas de beneficios, perdidas de ahorros, productividad o datos experimentados por el cliente o cualquier tercero, incluso si el causante ha sido advertido de dichos daños. En casos donde las leyes del estado o país no permite dichas limitaciones de responsabilidad, la responsabilidad estará limitada al precio pagado por la licencia. LANDETRO Software y sus vendedores y proveedores de licencias no proporcionan garantias de ningún tipo en referencia sus servicios de soporte.",
                                                                        "Noch LANDETRO Software, noch een van haar werknemers of leveranciers zijn aansprakelijk voor eventuele schade veroorzaakt door de software of LANDETRO’s toegang tot uw computer tijdens het gebruik van de software, inclusief maar niet beperkt tot indirecte, incidentele of speciale schade of gevolgschade, of schade voor het verlies van winst, gemiste besparingen, inkomsten, gegevens, voor klanten of derden, zelfs als de ontwikkelaar op de hoogte is gesteld van de mogelijkheid van dergelijke schade. In gevallen waarin de wet van de staat of het land niet toestaat dat een dergelijke beperking van de aansprakelijkheid wordt toegepast zal in ieder geval de aansprakelijkheid beperkt blijven tot de betaalde prijs voor de licentie. LANDETRO Software en haar leveranciers en licentiegevers geven geen garanties van welke aard danook met betrekking tot de levering van de diensten voor technische ondersteuning.", //Dutch //nieuwe string
                                                                       "Né LANDETRO Software né i suoi impiegati o rivenditori saranno responsabili per qualsiasi danno causato dal software oppure dall accesso dei rappresentanti LANDETRO sulla Vostra macchina mentre usano il software, inclusí ma non limitatí a danni indiretti, incidentali, speciali o consequenziali, oppure danni per la perdita di profitti, perdita di risparmi, reddito, data, sostenute dai clienti o terze parti, anche se il rapresentante vi ha informato della possibilitá di tali danni. In caso dove la legge dello stato o paese non consente queste limitazioni, la responsabilitá in ogni caso sara limitata all prezzo della licenza. LANDETRO Software e i suoi rivenditori e licenzianti non danno garanzie di nessun genere a riguardo del servizio di supporto tecnico."));

            // Shows the case-number pattern with placeholder letters. enterValidCaseNumber spells
            // the same pattern with digits, so a change to the pattern should be made in both
            // entries.
            LocalizedStrings.Add("caseNumberFormat", new LocalizationString("Case numbers are in the form of LANDETRO-XXXXXX-YYYYYY",
                                                                        "Fallnummern haben das Format LANDETRO-123456-123456",
                                                                        "Les numéros des tickets ont la forme suivante : LANDETRO-XXXXXX-YYYYYY",
                                                                        "Las referencias de caso tienen el formato siguiente: LANDETRO-XXXXXX-YYYYYYYY",
                                                                        "Case nummers zijn in de vorm van LANDETRO", //Dutch
                                                                        "I numeri delle chiamate sono nel formato LANDETRO-XXXXXX-YYYYYY"));
            // Validation message that repeats the pattern from caseNumberFormat. It carries no
            // placeholder, so the user's mistyped value is not echoed back.
            LocalizedStrings.Add("enterValidCaseNumber", new LocalizationString("Please enter a valid case number. They are in the format: LANDETRO-123456-123456",
                                                                        "Geben Sie bitte eine gueltige Fallnummer im Format LANDETRO-123456-123456 ein",
                                                                        "Veuillez entrer un numéro de ticket valide. Ils ont le format suivant:LANDETRO-123456-123456",
                                                                        "Por favor introduzca una referencia de caso correcta. El formato es el siguiente: LANDETRO-123456-123456",
                                                                        "Vul hier een geldig case nummer in alstublieft. Zij zijn in het format:LANDETRO-123456-123456", //Dutch //nieuwe string
                                                                        "Prego inserire un numero di chiamata valido. Il formato é: LANDETRO-123456-123456"));
            // Takes one placeholder for the local folder holding the kept files. Filled with a
            // path such as C:\Logs, the English text ends "You can find them here: C:\Logs".
            // IProgressView.UpdateStatusURL is documented to add a link to a log path.
            LocalizedStrings.Add("logsCollectedNotSent", new LocalizationString("Your logs have been collected, but not sent to support. You can find them here: {0}",
                                                                        "ihre Logs wurden eingesammelt, aber noch nicht an den Support uebermittelt, Sie koennen sie hier finden: {0}",
                                                                        "Vos fichiers de support ont été collectés, mais pas encore soumis au Support. Vous pouvez les consulter ici:  {0}",
                                                                        "Los ficheros de depuración han sido generados, pero no se han enviado al departamento de Soporte Técnico. Puede encontrarlos aqui:  {0}",
                                                                        "Uw logs zijn verzameld, maar niet naar support verzonden. U kunt ze hier vinden: {0}", //Dutch //nieuwe string
                                                                        "I vostri log sono stati collezionati, ma non sono stati inviati all supporto tecnico. Li potete trovare qui: {0}"));
            // the {0} replacement field is a clickable itemlink
            LocalizedStrings.Add("OK", new LocalizationString("OK",
                                                                        "OK",
                                                                        "O.K.",
                                                                        "Aceptar",
                                                                        "OK",//Dutch
                                                                        "OK"));
            // Counterpart of successfullyOpenedCase, used when files were added to an existing
            // case instead of opening a new one.
            LocalizedStrings.Add("caseUpdated", new LocalizationString("Your existing case has been updated.",
                                                                        "Ihr Fall wurde aktualisiert.",
                                                                        "Votre jurisprudence existante a été mise à jour",
                                                                        "Su existente caso ha sido actualizado",
                                                                        "DUTCH",
                                                                        "La vostra chiamata é stata aggiornata"));
            // A question whose answer comes from dialog buttons outside this table. The text
            // itself carries no yes or no wording to keep in step.
            LocalizedStrings.Add("wishToCancel", new LocalizationString("Are you sure you wish to cancel?",
                                                                        "Sind Sie sicher, dass Sie den Vorgang abbrechen wollen?",
                                                                        "Etes-vous sûr de vouloir annuler?",
                                                                        "Cancelar?",
                                                                        "Weet u zeker dat u wilt annuleren?", //Dutch //nieuwe string
                                                                        "Sei sicuro di voler annullare?"));
            // Label for the country field. Some languages include the colon and some do not; the
            // table stores each exactly as written.
            LocalizedStrings.Add("country", new LocalizationString("Country:",
                                                                        "Land",
                                                                        "Pays",
                                                                        "Pais:",
                                                                        "Land", //Dutch //nieuwe string
                                                                        "Paese"));
            // Progress caption. The English and Spanish texts end in three dots, which are plain
            // characters, not a format placeholder.
            LocalizedStrings.Add("collectingLogs", new LocalizationString("Collecting Logs...",
                                                                        "Sammeln Protokolle",
                                                                        "Collecte de journaux",
                                                                        "Recogiendo ficheros . . .",
                                                                        "Logbestanden aan het Verzamelen", //Dutch //nieuwe string
                                                                        "Raccogliere i log"));
            // Greeting text for the first screen. It pairs with welcomeNext, which asks the user
            // to accept the terms below it.
            LocalizedStrings.Add("welcome", new LocalizationString("Welcome to LANDETRO LogGatherer",
                                                                        "Willkommen nach LANDETRO LogGatherer.",
                                                                        "Bienvenue à LANDETRO LogGatherer",
                                                                        "Bienvenidos a LANDETRO LogGatherer",
                                                                        "Welkom bij LANDETRO LogGatherer", //Dutch //nieuwe string
                                                                        "Benvenuto sul raccoglitore dei Log di LANDETRO"));
            // Leads into the legal texts. It tells the user to read and accept the terms, so it
            // relies on the agree caption and legalAgreement1 appearing on the same screen.
            LocalizedStrings.Add("welcomeNext", new LocalizationString("LANDETRO LogGatherer will gather information on your MailEssentials installation. To continue, please read and accept the terms of usage below.",
                                                                        "LANDETRO LogGatherer sammeln Informationen über Ihre MailEssentials. Um fortzufahren, bitte lesen und akzeptieren Sie die Nutzungsbedingungen unter.",
                                                                        "Le collecteur de logs de LANDETRO va récolter les informations concernant votre installation de MailEssentials. Pour continuer veuillez accepter les conditions d’usage ci-dessous.",
                                                                        "LANDETRO LogGatherer recogerá información de su instalación de MailEssentials. Para continuar, por favor revise y acepte los terminos de uso.",
                                                                        "LANDETRO LogGatherer verzamelt de informatie op de MailEssentials installatie. Lees de gebruikersovereenkomst en accepteer deze om door te gaan.", //Dutch //nieuwe string
                                                                        "Il LANDETRO LogGatherer genera le informazioni dalla installazione di LANDETRO MailEssentials. Si prega di leggere i termini d'uso qui sotto per continuare."));
            // First self-update text, shown before any download starts. It has no placeholder for
            // a version number.
            LocalizedStrings.Add("checkNewVersion", new LocalizationString("Checking for New Version",
                                                                        "Ueberpruefe auf neue Version",
                                                                        "Vérification pour version nouveaux.",
                                                                        "Comprobando si hay nuevas versiones disponibles",
                                                                        "Controlerend  of er een nieuwe versie is beschikbaar", //Dutch //nieuwe string
                                                                        "Verifica presenza di una nuova versione"));

            // Prompt for the required last-name field marked with an asterisk in lastName.
            LocalizedStrings.Add("enterLastName", new LocalizationString("Please enter your last name.",
                                                                        "Nachnamen eingeben",
                                                                        "S'il vous plaît entrer votre nom de famille",
                                                                        "Introduzca su apellido.",
                                                                        "Vul een achternaam",//Dutch //nieuwe string
                                                                        "Inserisci il tuo cognome."));

            // Error for the required email field. The text reports a problem but does not say what
            // format is expected.
            LocalizedStrings.Add("enterValidEmail", new LocalizationString("Please enter a valid email.",
                                                                        "Bitte geben Sie eine gueltige E-Mail-Adresse ein",
                                                                        "Entrez un nouvelle adresse email SVP.",
                                                                        "Por favor introduzca una dirección de correo válida",
                                                                        "Vul alstublieft een geldig e-mailadres in.",//Dutch //nieuwe string
                                                                        "Inserire un indirizzo email valido"));

            // Shown when no supported product is found; every language says the tool will now
            // exit. This matches an empty result from IGathererController.GetInstalledProducts or
            // every IGathererModel.IsInstalled returning false.
            LocalizedStrings.Add("noProductsDetected", new LocalizationString("No LANDETRO Products Detected. LANDETRO Support Tool will now exit. If you believe this is in error, contact LANDETRO support.",
                                                                        "Es wurden keine LANDETRO-Produkte erkannt. Das LANDETRO Support Tool wird nun beended. Falls Sie der Meinung sind, dies ist falsch, wenden Sie sich bitte an den LANDETRO Support",
                                                                        "Aucun Produits LANDETRO détecté. L’outil de support LANDETRO sera terminé. Si vous croyez cela une erreur contactée LANDETRO support.",
                                                                        "No se han detectado productos de LANDETRO. La herramienta de soporte de LANDETRO se cerrará. Si cree que esto es erróneo, por favor contacte con el equipo de soporte de LANDETRO.",
                                                                        "r zijn geen LANDETRO producten aangetroffen", //Dutch
                                                                        "Nessun prodotto LANDETRO trovato. LANDETRO Support Tool uscirà dal programma. Se credi sia un errore, contatta il supporto tecnico LANDETRO."));
            // Shown when no product is chosen or none is installed. Unlike noProductsDetected, the
            // text does not say the tool will exit.
            LocalizedStrings.Add("noProductSelected", new LocalizationString("No product selected or no products installed on this machine.",
                                                                        "Es wurde kein Produkt ausgewaehlt oder es sind keine Produkte auf diesem Computer installiert",
                                                                        "Aucun produit sélectionné ou aucun produit installé sur l’ordinateur.",
                                                                        "No ha seleccionado producto o no hay productos instalados en esta máquina.",
                                                                        "Geen product geselecteerd of geen producten geïnstalleerd op deze computer.",//Dutch //nieuwe string
                                                                        "Nessun prodotto selezionato o nessun prodotto installato in questa macchina"));
            // Message for a failure of the tool itself. Contact details are fixed text inside each
            // literal, so a change to them must be repeated in all six.
            LocalizedStrings.Add("problemWithTool", new LocalizationString("There is a problem with the submission tool. Please contact LANDETRO Support here: kb.support.example",
                                                                        "Es gibt ein Problem mit dem Submission-Tool, wenden Sie sich bitte hier an den LANDETRO Support: kb.support.example",
                                                                        "Il y a une erreur avec l’outil de support. Contacter LANDETRO Support ici: kb.support.example",
                                                                        "There is a problem with the submission tool. Please contact LANDETRO Support here: kb.support.example",
                                                                        "Er is een probleem met het gebruik van de submission tool", //Dutch //nieuwe string
                                                                        "Riscontrato un problema con il sistema di segnalazione. Contatta il supporto LANDETRO qui: kb.support.example"));
            // Window title text, identical in every language. It must still be passed six times,
            // because each slot is a separate constructor argument.
            LocalizedStrings.Add("title", new LocalizationString("LANDETRO LogGatherer",
                                                                        "LANDETRO LogGatherer",
                                                                        "LANDETRO LogGatherer",
                                                                        "LANDETRO LogGatherer",
                                                                        "LANDETRO LogGatherer", //Dutch //nieuwe string
                                                                        "LANDETRO LogGatherer"));

            // Prompt tied to the problem field. It explains why the description is needed, so the
            // same wording serves as both instruction and validation message.
            LocalizedStrings.Add("enterProblemDescription", new LocalizationString("Please enter a problem description. This is how the technician will know how to help you.", //English
                                                                        "Bitte geben Sie eine genaue Problembeschreibung ein, damit der Techniker weiß, wie er Ihnen weiterhelfen kann", //German
                                                                        "Entrer une description du problème, s'il vous plaît. C'est ainsi que le technicien saura vous aider", //French
                                                                        "Escriba la descripción del problema por favor. De esta manera el técnico sabrá de qué forma ayudarlo.", //Spanish
                                                                        "Vul een omschrijving van het probleem. Dit is hoe de technicus zal weten hoe om u te helpen.", //Dutch //nieuwe string
                                                                        "La prego di inserire una descrizione del problema. Questa descrizione aiuterà il tecnico a risolvere il problema.")); //Italian
        }
    }
}
