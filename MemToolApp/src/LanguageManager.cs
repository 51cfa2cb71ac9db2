/*
 * Keeps the list of languages the program offers and tracks which one is active. The constructor
 * builds eight entries from fixed culture ids, resets the stored initial language to the first
 * entry, and then picks the active language from the thread's current culture. Selecting an active
 * index moves the IsSelected flag, switches the UI culture through CultureManager, and updates
 * FlowDirection and CurrentCulture. Only InitialLanguageIndex is persisted to JSON; the active
 * language is not.
 */
namespace MemToolApp {
    using Infralution.Localization.Wpf;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    
    
    public class LanguageManager : Fenrivel.Mvvm.ObservableProperties
    {
        private AppInfo Info = AppInfo.Instance;

        /// <summary>
        /// Entries are added before Init and SetActiveLanguage because both index into
        /// LanguageList. An entry's position is its index, with English at 0 acting as the
        /// fallback.
        /// </summary>
        public LanguageManager() {
            this.LanguageList = new List<LanguageEntry>();
            AddLanguageEntry("en", "");
            AddLanguageEntry("ar", "");
            AddLanguageEntry("es", "");
            AddLanguageEntry("fr", "");
            AddLanguageEntry("nl", "");
            AddLanguageEntry("pt-BR", "");
            AddLanguageEntry("ru", "");
            AddLanguageEntry("zh-Hans", "");

            // ForcePropertyChange is switched on only around Init and the first language
            // selection.
            this.ForcePropertyChange = true;
            this.Init();
            // find active language based on current thread culture
            this.SetActiveLanguage(Thread.CurrentThread.CurrentCulture);

            this.ForcePropertyChange = false;
        }

        [JsonIgnore]
        public List<LanguageEntry> LanguageList { get; private set; }

        [JsonIgnore]
        public int ActiveLanguageIndex {
            get {
                return _ActiveLanguageIndex;
            }
            set {
                // Read before SetValue replaces the index, so the old entry can be deselected
                // afterwards. It is null on the first selection.
                var prev = this.ActiveLanguage; // previously active language
                // check index range
                if (value < 0 || value >= LanguageList.Count) {
                    // Any out-of-range index, such as -1 or 8 with eight entries, falls back to 0.
                    value = 0;
                }
                if (this.SetValue(ref this._ActiveLanguageIndex, value, "ActiveLanguageIndex")) {
                    // get the new active language
                    var language = LanguageList[value];
                    if (prev != null) {
                        prev.IsSelected = false;
                    }
                    language.IsSelected = true;
                    // The UI culture, flow direction and CurrentCulture are all taken from the
                    // same newly selected entry.
                    CultureManager.UICulture = language.Culture;
                    this.ActiveLanguage = language;
                    if (this.ActiveLanguage.IsRightToLeft) {
                        this.FlowDirection = FlowDirection.RightToLeft;
                    }
                    else {
                        this.FlowDirection = FlowDirection.LeftToRight;
                    }
                    this.CurrentCulture = ActiveLanguage.Culture;
                    Info.Log.LogInfo("Language set to " + this.CurrentCulture.EnglishName);
                }
            }
        }
        private int _ActiveLanguageIndex;
        
        [JsonIgnore]
        public LanguageEntry ActiveLanguage {
            get {
                return this._ActiveLanguage;
            }
            private set {
                this.SetValue(ref this._ActiveLanguage, value, "ActiveLanguage");
            }
        }
        private LanguageEntry _ActiveLanguage;
        
        /// <summary>
        /// The persisted language preference. Setting it only updates InitialLanguage, after
        /// clamping out-of-range values to 0; it does not change the active language or the UI
        /// culture.
        /// </summary>
        [JsonProperty]
        public int InitialLanguageIndex {
            get {
                return _InitialLanguageIndex;
            }
            set {
                // check range
                if (value < 0 || value >= LanguageList.Count) {
                    value = 0;
                }
                if (this.SetValue(ref this._InitialLanguageIndex, value, "InitialLanguageIndex")) {
                    this.InitialLanguage = LanguageList[value];
                }
            }
        }
        private int _InitialLanguageIndex;
        
        [JsonIgnore]
        public LanguageEntry InitialLanguage {
            get {
                return this._InitialLanguage;
            }
            private set {
                this.SetValue(ref this._InitialLanguage, value, "InitialLanguage");
            }
        }
        private LanguageEntry _InitialLanguage;
        
        [JsonIgnore]
        public FlowDirection FlowDirection {
            get {
                return this._FlowDirection;
            }
            set {
                this.SetValue(ref this._FlowDirection, value, "FlowDirection");
            }
        }
        private FlowDirection _FlowDirection;
        
        [JsonIgnore]
        public CultureInfo CurrentCulture {
            get {
                return _CurrentCulture;
            }
            private set {
                this.SetValue(ref this._CurrentCulture, value, "CurrentCulture");
            }
        }
        private CultureInfo _CurrentCulture;

        public void Init() {
            this.InitialLanguageIndex = 0;  // default to 1st language entry (English)
        }

        /// <summary>
        /// Compares the culture's lowercase two-letter ISO code with the entry ids; for example,
        /// fr-CA gives fr and selects index 3. Only an id exactly equal to that code matches. With
        /// no match, the loop ends with index equal to the count and index 0 is chosen.
        /// </summary>
        public void SetActiveLanguage(CultureInfo culture) {
            var twoLetter = culture.TwoLetterISOLanguageName.ToLower();
            int index = 0;
            for (; index < LanguageList.Count; index++) {
                if (LanguageList[index].Id == twoLetter) {
                    this.ActiveLanguageIndex = index;
                    break;
                }
            }
            if (index >= LanguageList.Count) {
                this.ActiveLanguageIndex = 0;
            }
        }

        /// <summary>
        /// Builds a CultureInfo from id, whose constructor throws for an unknown culture name, or
        /// uses the thread's UI culture when id is empty. An empty name is replaced by the
        /// culture's native name, and the entry gets its list position as its index.
        /// </summary>
        private void AddLanguageEntry(string id = "", string name = "") {
            CultureInfo your_culture = null;
            if (!string.IsNullOrEmpty(id)) { // id is not empty -> use it to create the culture info
                your_culture = new CultureInfo(id);
            }
            else { // id is empty -> use current culture info
                your_culture = Thread.CurrentThread.CurrentUICulture;
            }
            if (string.IsNullOrEmpty(name)) { // name is empty -> use the current culture's native name
                name = your_culture.NativeName;
            }
            LanguageList.Add(new LanguageEntry(your_culture, id, name, LanguageList.Count));
        }
    }
}
