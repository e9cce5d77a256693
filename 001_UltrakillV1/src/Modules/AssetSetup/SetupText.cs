/*
 * Supplies every user-facing string of the asset setup by key, in English or Italian. The public
 * Language field picks the language. The Italian property turns that choice into a yes/no on every
 * read and caches nothing, so changing Language or the game's language affects the very next Get
 * call. Get looks the key up in the Italian table when Italian is chosen, then in the English
 * table, and finally returns the key itself. Lookups can be made before the game's language system
 * is ready, because that case drops back to the OS language instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltrakillV1.Modules.AssetSetup
{
    // Every string the setup shows. English is the catalogue; Italian is used when
    // the game's language is Italian — the game's language setting (RoR2) is the
    // source of truth, the OS language is only a fallback.
    public static class SetupText
    {
        /// <summary>
        /// English table, the last one Get consults before it returns the raw key, so a key missing
        /// here shows up on screen as the key itself. The collection initializer adds entries with
        /// Add, which throws on a duplicate key. A duplicate would fail the static initialization
        /// of SetupText and break every lookup, not just that one entry.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            { "title", "ULTRAKILL V1 — first-time setup" },
            { "intro", "V1's models, animations, sounds and icons come from ULTRAKILL and are not included in this mod. "
                       + "The setup creates them from your own copy of ULTRAKILL. It takes a few seconds and only reads "
                       + "ULTRAKILL's files: nothing in your game is changed." },
            { "intro.outdated", "This version of the mod needs updated V1 assets. They will be rebuilt from your copy of "
                       + "ULTRAKILL (a few seconds); the current ones stay in use until the new ones are ready." },
            { "intro.damaged", "V1's generated assets are missing or damaged. Rebuild them from your copy of ULTRAKILL "
                       + "(a few seconds)." },
            { "intro.fallback", "Until then V1 is playable with placeholder visuals and vanilla sounds." },
            { "found", "ULTRAKILL folder:" },
            { "choose", "Choose your ULTRAKILL folder (the one containing ULTRAKILL.exe, usually "
                       + "...\\steamapps\\common\\ULTRAKILL): paste it or use Browse." },
            { "search.offer", "Or let the mod look for it: it will check your Steam libraries and common game folders "
                       + "on this PC, reading folder names only." },
            { "search.button", "Search my PC for ULTRAKILL" },
            { "search.none", "The search didn't find ULTRAKILL. Choose its folder above." },
            { "other.folder", "Choose another folder" },
            { "start", "Set up now" },
            { "browse", "Browse…" },
            { "use.folder", "Use this folder" },
            { "later", "Later" },
            { "never", "Don't ask again" },
            { "cancel", "Cancel" },
            { "retry", "Retry" },
            { "open.log", "Open log" },
            { "close", "Close" },
            { "quit", "Quit game" },
            { "running", "Setting up V1…" },
            { "done", "V1 is ready! Restart Risk of Rain 2 to load the ULTRAKILL assets." },
            { "done.warnings", "Some sounds couldn't be converted and will use the vanilla ones (details in the log)." },
            { "done.changed", "Your ULTRAKILL version differs from the one the mod was tested with; the assets were "
                       + "built anyway (details in the log)." },
            { "failed", "The setup didn't complete. The game and the mod keep working with placeholder visuals." },
            { "corner", "V1: set up ULTRAKILL assets" },
            { "browse.hint", "The folder picker may open behind the game window (Alt+Tab)." },
            { "invalid.folder", "That folder doesn't contain ULTRAKILL's data (ULTRAKILL_Data\\StreamingAssets\\aa)." },
            { "stage.check", "Checking files" },
            { "stage.locate", "Looking for ULTRAKILL" },
            { "stage.read", "Reading ULTRAKILL's files" },
            { "stage.copy", "Extracting models, textures and animations" },
            { "stage.sound", "Converting sounds" },
            { "stage.image", "Composing icons" },
            { "stage.mesh", "Rebuilding weapon models" },
            { "stage.write", "Writing the asset bundle" },
            { "stage.install", "Installing" },
            { "stage.verify", "Verifying" },
            { "stage.done", "Done" },
            { "setup.error.notfound", "That folder doesn't contain ULTRAKILL. Choose the folder that contains ULTRAKILL.exe." },
            { "setup.error.gamefiles", "Some ULTRAKILL files are missing or unreadable. In Steam: right-click ULTRAKILL > "
                       + "Properties > Installed Files > Verify integrity of game files, then retry." },
            { "setup.error.version", "Your ULTRAKILL version doesn't contain an asset this mod needs. Update ULTRAKILL and "
                       + "the mod, then retry; if it persists, report it with the log." },
            { "setup.error.template", "The mod's setup files are missing or damaged. Reinstall the mod from your mod manager." },
            { "setup.error.recipe", "The mod's setup files are missing or damaged. Reinstall the mod from your mod manager." },
            { "setup.error.disk", "Not enough free disk space: about 100 MB are needed on the drive that holds the generated files." },
            { "setup.error.write", "The generated files couldn't be written. Make sure the folder isn't read-only or blocked by an antivirus, then retry." },
            { "setup.error.busy", "Another setup is already running (is the game open twice?)." },
            { "setup.error.cancelled", "Setup cancelled. Nothing was changed." },
            { "setup.error.convert", "Converting an asset failed. Please report it with the log." },
            { "setup.error.unexpected", "Unexpected error. Please report it with the log." }
        };

        /// <summary>
        /// Italian table, holding the same keys as the English one. A key left out here falls back
        /// to the English text rather than to the raw key. The same duplicate-key rule applies: a
        /// repeated key makes the type's static initialization throw. "setup.error.template" and
        /// "setup.error.recipe" intentionally map to the same sentence in both languages.
        /// </summary>
        private static readonly Dictionary<string, string> It = new Dictionary<string, string>
        {
            { "title", "ULTRAKILL V1 — configurazione iniziale" },
            { "intro", "Modelli, animazioni, suoni e icone di V1 provengono da ULTRAKILL e non sono inclusi nella mod. "
                       + "La configurazione li crea dalla tua copia di ULTRAKILL. Richiede pochi secondi e legge "
                       + "soltanto i file di ULTRAKILL: il gioco non viene modificato." },
            { "intro.outdated", "Questa versione della mod richiede asset di V1 aggiornati. Verranno ricreati dalla tua "
                       + "copia di ULTRAKILL (pochi secondi); quelli attuali restano in uso finché i nuovi non sono pronti." },
            { "intro.damaged", "Gli asset generati di V1 mancano o sono danneggiati. Ricreali dalla tua copia di "
                       + "ULTRAKILL (pochi secondi)." },
            { "intro.fallback", "Nel frattempo V1 è giocabile con grafica provvisoria e suoni originali di Risk of Rain 2." },
            { "found", "Cartella di ULTRAKILL:" },
            { "choose", "Scegli la cartella di ULTRAKILL (quella che contiene ULTRAKILL.exe, di solito "
                       + "...\\steamapps\\common\\ULTRAKILL): incollala oppure usa Sfoglia." },
            { "search.offer", "Oppure lascia che la mod la cerchi: controllerà le librerie Steam e le cartelle di gioco "
                       + "più comuni su questo PC, leggendo solo i nomi delle cartelle." },
            { "search.button", "Cerca ULTRAKILL nel mio PC" },
            { "search.none", "La ricerca non ha trovato ULTRAKILL. Scegli la cartella qui sopra." },
            { "other.folder", "Scegli un'altra cartella" },
            { "start", "Configura ora" },
            { "browse", "Sfoglia…" },
            { "use.folder", "Usa questa cartella" },
            { "later", "Più tardi" },
            { "never", "Non chiedere più" },
            { "cancel", "Annulla" },
            { "retry", "Riprova" },
            { "open.log", "Apri log" },
            { "close", "Chiudi" },
            { "quit", "Esci dal gioco" },
            { "running", "Configurazione di V1…" },
            { "done", "V1 è pronto! Riavvia Risk of Rain 2 per caricare gli asset di ULTRAKILL." },
            { "done.warnings", "Alcuni suoni non sono stati convertiti e useranno quelli originali (dettagli nel log)." },
            { "done.changed", "La tua versione di ULTRAKILL è diversa da quella con cui la mod è stata testata; gli asset "
                       + "sono stati creati comunque (dettagli nel log)." },
            { "failed", "La configurazione non è stata completata. Il gioco e la mod continuano a funzionare con la grafica provvisoria." },
            { "corner", "V1: configura gli asset di ULTRAKILL" },
            { "browse.hint", "La finestra di selezione potrebbe aprirsi dietro al gioco (Alt+Tab)." },
            { "invalid.folder", "Quella cartella non contiene i dati di ULTRAKILL (ULTRAKILL_Data\\StreamingAssets\\aa)." },
            { "stage.check", "Controllo dei file" },
            { "stage.locate", "Ricerca di ULTRAKILL" },
            { "stage.read", "Lettura dei file di ULTRAKILL" },
            { "stage.copy", "Estrazione di modelli, texture e animazioni" },
            { "stage.sound", "Conversione dei suoni" },
            { "stage.image", "Composizione delle icone" },
            { "stage.mesh", "Ricostruzione dei modelli delle armi" },
            { "stage.write", "Scrittura dell'AssetBundle" },
            { "stage.install", "Installazione" },
            { "stage.verify", "Verifica" },
            { "stage.done", "Completato" },
            { "setup.error.notfound", "Quella cartella non contiene ULTRAKILL. Scegli la cartella che contiene ULTRAKILL.exe." },
            { "setup.error.gamefiles", "Alcuni file di ULTRAKILL mancano o non sono leggibili. Su Steam: tasto destro su "
                       + "ULTRAKILL > Proprietà > File installati > Verifica l'integrità dei file di gioco, poi riprova." },
            { "setup.error.version", "La tua versione di ULTRAKILL non contiene un asset necessario alla mod. Aggiorna "
                       + "ULTRAKILL e la mod, poi riprova; se il problema persiste, segnalalo allegando il log." },
            { "setup.error.template", "I file di configurazione della mod mancano o sono danneggiati. Reinstalla la mod dal tuo mod manager." },
            { "setup.error.recipe", "I file di configurazione della mod mancano o sono danneggiati. Reinstalla la mod dal tuo mod manager." },
            { "setup.error.disk", "Spazio su disco insufficiente: servono circa 100 MB sull'unità che contiene i file generati." },
            { "setup.error.write", "Impossibile scrivere i file generati. Verifica che la cartella non sia di sola lettura o bloccata da un antivirus, poi riprova." },
            { "setup.error.busy", "È già in corso un'altra configurazione (il gioco è aperto due volte?)." },
            { "setup.error.cancelled", "Configurazione annullata. Non è stato modificato nulla." },
            { "setup.error.convert", "La conversione di un asset non è riuscita. Segnalalo allegando il log." },
            { "setup.error.unexpected", "Errore imprevisto. Segnalalo allegando il log." }
        };

        // "auto" | "it" | "en".
        public static string Language = "auto";

        /// <summary>
        /// Worked out again on every read, so nothing needs resetting after Language changes. The
        /// comparisons with "it" and "en" are ordinal and case-sensitive. "IT", "En" or any other
        /// unexpected value, including null, behaves like "auto".
        /// </summary>
        public static bool Italian
        {
            get
            {
                // A forced "it" wins over both the game's language and the OS language.
                if (Language == "it")
                    return true;
                // A forced "en" likewise skips both detection steps.
                if (Language == "en")
                    return false;
                // Any exception from reading the game's language is swallowed here, and control
                // moves on to the OS check below. The setup screen therefore still gets a language
                // even when it runs before the game has loaded its language data.
                try
                {
                    // The game's chosen language takes priority over the OS language.
                    string lang = RoR2.Language.currentLanguageName;
                    // Any name that begins with "it", in any case, counts as Italian. A non-empty
                    // name that does not begin with "it" returns false right away, without looking
                    // at the OS. For example, a game set to English on an Italian system yields
                    // English. Only a null or empty name falls through to the OS check.
                    if (!string.IsNullOrEmpty(lang))
                        return lang.StartsWith("it", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                    // RoR2.Language may not be up yet at the earliest stages.
                }
                // Reached only when the game's language name is null or empty, or when reading it
                // threw. The OS language then decides.
                return Application.systemLanguage == SystemLanguage.Italian;
            }
        }

        /// <summary>
        /// Returns the display text for a key. It checks the Italian table (only when Italian is
        /// active), then the English table, then falls back to the key. It never returns null and
        /// never throws for a missing key, so callers can pass its result straight to the UI.
        /// </summary>
        public static string Get(string key)
        {
            // A null key returns an empty string before any lookup, since Dictionary.TryGetValue
            // throws ArgumentNullException on a null key.
            if (key == null)
                return "";
            // Italian is read once per call, and the Italian table is only touched when it is
            // true. A key present only in English, while Italian is active, moves on to the next
            // line and gets the English text.
            if (Italian && It.TryGetValue(key, out string translated))
                return translated;
            // An unknown key comes back unchanged, for example Get("stage.unknown") returns
            // "stage.unknown". A missing entry therefore stays visible on screen instead of
            // appearing blank.
            return En.TryGetValue(key, out string english) ? english : key;
        }
    }
}
