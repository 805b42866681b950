/*
 * Holds the editable settings of one partition and reports validation results through
 * IDataErrorInfo. Each combo box binds a Selected* key/value pair, and its setter pushes the key
 * into a string property. That property parses the key into an enum field, adjusts dependent
 * fields, runs ValidatePartition and raises PropertyChanged for every property whose shown value
 * may have changed. The ValidationCommand delegate does the checking: it receives the changed
 * column name and this partition's Index, and its errors are exposed through the indexer, Error,
 * FirstError and PageHasError. ReValidate re-runs the delegate for the whole partition and
 * re-raises every bound property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Resources = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// Size state is split across three fields. _size holds the current rounded value, or -1 for
    /// fill drive. _sizeText holds what the size box shows. _originalSize holds the first numeric
    /// size received, in MB. The first numeric size is handled differently from later ones; see
    /// SizeMBAsString.
    /// </summary>
    public class PartitionInfoViewModel : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Stores partition size
        /// </summary>
        private int _size;
        private string _sizeText;
        private PartitionSizeUnit _sizenUnit;
        private PartitionFileSystem _fileSystem;
        private PartitionFunction _function;
        private PartitionType _type;
        private PartitionIfSizeChanges _sizeChanges;

        private string _label;
        /// <summary>
        /// Starts as a resource string. SelectedEspSize treats EspPartitionSizeList[0] as the
        /// placeholder and parses any other value as an integer size.
        /// </summary>
        private string _selectedSize = Resources.Enum_PartitionFunction_Select;
        private bool _visible = true;
        /// <summary>
        /// While true, SizeMBAsString shows "*" whatever _sizeText holds.
        /// </summary>
        private bool _fillDrive = false;
        private int _index;
        private int _originalSize;
        private List<string> _espPartitionSizeList;
        private bool _isBootable;
        /// <summary>
        /// Each Selected* pair holds the key and localised text chosen in a combo box; the key is
        /// an enum name parsed by the matching string property.
        /// </summary>
        private KeyValuePair<string, string> _selectedPartitionSizeUnit;
        private KeyValuePair<string, string> _selectedIfSizeChanges;
        private KeyValuePair<string, string> _selectedFunction;
        private KeyValuePair<string, string> _selectedFileSystem;
        private KeyValuePair<string, string> _selectedType;
        private string _error;
        /// <summary>
        /// Per-column messages from the last failed validation, or null when it passed or no
        /// delegate is set. _error holds the same messages flattened and de-duplicated.
        /// </summary>
        private Dictionary<string, string> _errors;
        /// <summary>
        /// Cleared by the first numeric size assignment, which only records _originalSize.
        /// </summary>
        private bool _firstSizeSet = true;
        /// <summary>
        /// Culture used to localise the enum lists. When MainApplication.CultureManager is not set,
        /// a new CultureManager is created just to read its culture.
        /// </summary>
        private System.Globalization.CultureInfo currentCulture =
                     MainApplication.CultureManager == null
                     ? new Core.CultureManager(null).CurrentCulture
                     : MainApplication.CultureManager.CurrentCulture;

        /// <summary>
        /// Called by ValidatePartition with the column name, Index and a revalidating flag. It
        /// returns true when the partition is valid; otherwise it fills an errors dictionary keyed
        /// by column.
        /// </summary>
        public ValidationPartitionsDelegate ValidationCommand { get; set; }

        /// <summary>
        /// Also raises HideCommandText so the toggle caption follows the state.
        /// </summary>
        public bool Visible 
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnPropertyChanged("Visible");
                    OnPropertyChanged("HideCommandText");
                }
            }
        }

        public string HideCommandText
        {
            get
            {
                if (Visible)
                    return Resources.c_PartitionControl_HideSettingText;
                else
                    return Resources.c_PartitionControl_UnhideSettingText;
            }
        }

        #region Partition Size
        public string SizeMBAsString
        {
            get 
            {
                return _fillDrive ? "*" : _sizeText;
            }
            set
            {
                // A number is rounded up to a whole value: "1.2" becomes 2 and "3" stays 3. Any
                // input that rounds to -1 turns on fill drive. The literal "*" sets fill drive,
                // sets size to -1 and forces the size-change rule to FillDrive. Any other text is
                // kept as typed with _size unchanged, so validation can report it. Parsing uses
                // the thread's current culture, not currentCulture.
                var text = string.Empty;
                float newSize;
                if (float.TryParse(value, out newSize) && value != "*")
                {
                    // The first numeric value only records _originalSize, converted to MB when the
                    // unit is GB (2 GB gives 2048). _size is reset to 0 and the text is left
                    // empty.
                    if (_firstSizeSet)
                    {
                        _size = 0;
                        _originalSize = Round(newSize, true) * (_sizenUnit == PartitionSizeUnit.GB ? 1024 : 1);
                        _firstSizeSet = false;
                    }
                    else
                    {
                        _size = Round(newSize, true);
                        text = _size.ToString();
                        _fillDrive = _size == -1;
                    }
                }
                else if (value == "*")
                {
                    // Fill drive is stored as _size -1, and SizeMBAsNumber returns that value.
                    _fillDrive = true;
                    _size = -1;
                    text = "*";
                    _sizeChanges = PartitionIfSizeChanges.FillDrive;
                }
                else
                {
                    _fillDrive = false;
                    text = value;
                }
                _sizeText = text;

                // The "*" branch writes _sizeChanges without going through its setter, so
                // IfSizeChanges is raised here along with SizeUnit and FileSystem. Their bound
                // controls then re-read values that depend on the new size.
                ValidatePartition("SizeMBAsString");
                OnPropertyChanged("SizeUnit");
                OnPropertyChanged("FileSystem");
                OnPropertyChanged("IfSizeChanges");
            }
        }
        /// <summary>
        /// Size in MB taken from the first numeric assignment; later edits leave it unchanged.
        /// </summary>
        public int OriginalSize
        {
            get
            {
                return _originalSize;
            }
        }
        /// <summary>
        /// The rounded current size in the selected unit, with no GB conversion, or -1 for fill
        /// drive.
        /// </summary>
        public int SizeMBAsNumber
        {
            get
            {
                return _size;
            }
        }
        /// <summary>
        /// Formats _originalSize, so it shows the first size received rather than the current one.
        /// </summary>
        public string SizeText
        {
            get
            {
                return string.Format(Resources.c_PartitionControl_SizeBlockText, _originalSize);
            }
        }
        public bool FillDrive
        {
            get { return _fillDrive; }
        }
        #endregion

        #region Partition Size Unit
        /// <summary>
        /// Uses the same Data/Wim/NonWimBootable rule as IfSizeChangesEnabled and
        /// FileSystemEnabled. The Function setter raises all three when the function changes.
        /// </summary>
        public bool SizeChangesEnabled
        {
            get
            {
                return _function == PartitionFunction.Data ||
                    _function == PartitionFunction.Wim ||
                    _function == PartitionFunction.NonWimBootable;
            }
        }
        public string SizeUnit
        {
            get { return _sizenUnit.ToString(); }
            set
            {
                // Enum.Parse throws on a name that is not a PartitionSizeUnit member. Validation
                // and notifications happen only when the unit actually changes.
                var unit = (PartitionSizeUnit)Enum.Parse(typeof(PartitionSizeUnit), value);
                if (_sizenUnit != unit)
                {
                    _sizenUnit = unit;
                    ValidatePartition("SizeUnit");
                    OnPropertyChanged("SizeMBAsString");
                    OnPropertyChanged("FileSystem");
                }
            }
        }

        public KeyValuePair<string, string> SelectedPartionSizeUnit
        {
            get { return _selectedPartitionSizeUnit; }
            set
            {
                _selectedPartitionSizeUnit = value;
                // Passing the key through Enum.Parse and back normalises it to the member name, so
                // a numeric key such as "1" reaches SizeUnit as a name. Every Selected* setter
                // follows this pattern: store the pair, set the string property, then notify.
                SizeUnit = Enum.Parse(typeof(PartitionSizeUnit), value.Key).ToString();
                OnPropertyChanged("SelectedPartionSizeUnit");
            }
        }

        /// <summary>
        /// Calls Utils.GetDict on each read to build the localised choices from the enum and
        /// currentCulture.
        /// </summary>
        public IDictionary<string, string> PartitionSizeUnitList
        {
            get
            {
                return Utils.GetDict(Resources.ResourceManager, currentCulture, typeof(PartitionSizeUnit));
            }
        }
        #endregion

        #region Partition Size Change
        public IDictionary<string, string> PartitionIfSizeChangesList
        {
            get
            {
                return Utils.GetDict(Resources.ResourceManager, currentCulture, typeof(PartitionIfSizeChanges));
            }
        }
        public bool IfSizeChangesEnabled
        {
            get
            {
                return _function == PartitionFunction.Data ||
                    _function == PartitionFunction.Wim ||
                    _function == PartitionFunction.NonWimBootable;
            }
        }
        public string IfSizeChanges
        {
            get
            {
                return _sizeChanges.ToString();
            }
            set
            {
                // Validated only when the rule changes. The SelectedIfSizeChanges setter raises
                // its own notification after this returns.
                var sizeChanges = (PartitionIfSizeChanges)Enum.Parse(typeof(PartitionIfSizeChanges), value);
                if (_sizeChanges != sizeChanges)
                {
                    _sizeChanges = sizeChanges;
                    ValidatePartition("IfSizeChanges");
                }
            }
        }
        public KeyValuePair<string, string> SelectedIfSizeChanges
        {
            get { return _selectedIfSizeChanges; }
            set
            {
                _selectedIfSizeChanges = value;
                IfSizeChanges = Enum.Parse(typeof(PartitionIfSizeChanges), value.Key).ToString();
                OnPropertyChanged("SelectedIfSizeChanges");
            }
        }
        /// <summary>
        /// Typed access to the same field that IfSizeChanges exposes as a name.
        /// </summary>
        public PartitionIfSizeChanges IfSizeChangesValue
        {
            get { return _sizeChanges; }
        }
        #endregion

        #region Partition Function
        public bool FileSystemEnabled
        {
            get
            {
                return _function == PartitionFunction.Data ||
                    _function == PartitionFunction.Wim ||
                    _function == PartitionFunction.NonWimBootable;
            }
        }
        public string Function
        {
            get { return _function.ToString(); }
            set
            {
                // A new function resets the dependent fields to the defaults PartitionHelper gives
                // for it: size-change rule, file system and unit. The unit lookup also receives
                // the current unit. _selectedFileSystem is written directly, which bypasses the
                // FileSystem setter and its extra validation. All notifications follow the single
                // validation, so bindings read the full new set of values.
                var function = (PartitionFunction)Enum.Parse(typeof(PartitionFunction), value);
                if (_function != function)
                {
                    _function = function;
                    _sizeChanges = PartitionHelper.GetSizeChange(_function);
                    _fileSystem = PartitionHelper.GetFileSystem(_function);
                    _selectedFileSystem = Utils.TryParse<PartitionFileSystem>(_fileSystem.ToString(), Resources.ResourceManager, currentCulture);
                    _sizenUnit = PartitionHelper.GetSizeUnit(_function, _sizenUnit);
                    ValidatePartition("Function");
                    OnPropertyChanged("IfSizeChanges");
                    OnPropertyChanged("SizeUnit");
                    OnPropertyChanged("FileSystem");
                    OnPropertyChanged("SelectedFileSystem");
                    OnPropertyChanged("IfSizeChangesEnabled");
                    OnPropertyChanged("SizeChangesEnabled");
                    OnPropertyChanged("FileSystemEnabled");
                    OnPropertyChanged("IsEspPartition");
                }
            }
        }
        public KeyValuePair<string, string> SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                _selectedFunction = value;
                Function = Enum.Parse(typeof(PartitionFunction), value.Key).ToString();
                OnPropertyChanged("SelectedFunction");
            }
        }
        public IDictionary<string, string> PartitionFunctionList
        {
            get
            {
                return Utils.GetDict(Resources.ResourceManager, currentCulture, typeof(PartitionFunction));
            }
        }
        #endregion

        #region File System
        public string FileSystem
        {
            get { return _fileSystem.ToString(); }
            set
            {
                // Validated and notified only on an actual change. SizeMBAsString and SizeUnit are
                // re-raised because their bindings are refreshed together with the file system.
                var fileSystem = (PartitionFileSystem)Enum.Parse(typeof(PartitionFileSystem), value);
                if (_fileSystem != fileSystem)
                {
                    _fileSystem = fileSystem;
                    ValidatePartition("FileSystem");
                    OnPropertyChanged("SizeMBAsString");
                    OnPropertyChanged("SizeUnit");
                }
            }
        }
        public KeyValuePair<string, string> SelectedFileSystem
        {
            get { return _selectedFileSystem; }
            set
            {
                _selectedFileSystem = value;
                FileSystem = Enum.Parse(typeof(PartitionFileSystem), value.Key).ToString();
                OnPropertyChanged("SelectedFileSystem");
            }
        }
        public IDictionary<string, string> PartitionFileSystemList
        {
            get
            {
                return Utils.GetDict(Resources.ResourceManager, currentCulture, typeof(PartitionFileSystem));
            }
        }
        #endregion

        #region Type
        public string Type
        {
            get { return _type.ToString(); }
            set
            {
                // An unknown name makes Enum.Parse throw; an unchanged type skips validation.
                var type = (PartitionType)Enum.Parse(typeof(PartitionType), value);
                if (_type != type)
                {
                    _type = type;
                    ValidatePartition("Type");
                }
            }
        }
        public KeyValuePair<string, string> SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                Type = Enum.Parse(typeof(PartitionType), value.Key).ToString();
                OnPropertyChanged("SelectedType");
            }
        }
        public IDictionary<string, string> PartitionTypeList
        {
            get
            {
                return Utils.GetDict(Resources.ResourceManager, currentCulture, typeof(PartitionType));
            }
        }
        #endregion

        #region Label
        public string Label
        {
            get { return _label; }
            set 
            {
                // Validates on change but raises no notification of its own; ReValidate re-raises
                // Label.
                if (_label != value)
                {
                    _label = value;
                    ValidatePartition("Label");
                }
            }
        }
        #endregion

        #region DriveLetter
        /// <summary>
        /// DriveLetter and the WIM fields are plain auto-properties with no validation or change
        /// notification.
        /// </summary>
        public string DriveLetter { get; set; }
        #endregion

        #region WimImageName
        public string WimImageName { get; set; }
        #endregion

        #region WimImageDescription
        public string WimImageDescription { get; set; }
        #endregion


        #region WimImageId
        public int WimImageId { get; set; }
        #endregion

        #region Index
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Raises Index and IndexText on every set, even when the value is unchanged.
                // ValidatePartition passes this value to the delegate.
                _index = value;
                OnPropertyChanged("Index");
                OnPropertyChanged("IndexText");
            }
        }
        public string IndexText
        {
            get
            {
                return string.Format(Resources.c_PartitionControl_PartitionIndex, _index);
            }
        }
        #endregion

        #region IsEspPartition

        /// <summary>
        /// The Function setter raises this whenever the function changes.
        /// </summary>
        public bool IsEspPartition
        {
            get
            {
                return _function == PartitionFunction.Esp;
            }
        }
        #endregion

        #region EspSizeList

        public string SelectedEspSize
        {
            get
            {
                return _selectedSize;
            }
            // Choosing an ESP size sets the unit to MB without notifying SizeUnit. For any choice
            // other than the placeholder at index 0, it parses the value with Int32.Parse and
            // routes it through SizeMBAsString. If that is the first numeric size the partition
            // receives, SizeMBAsString records it as _originalSize and resets _size to 0.
            // Afterwards the same value becomes _size, e.g. "100" gives 100.
            set
            {
                if (_selectedSize != value)
                {
                    _selectedSize = value;
                    _sizenUnit = PartitionSizeUnit.MB;

                    if (_selectedSize != EspPartitionSizeList[0])
                    {
                        _size = Int32.Parse(_selectedSize);
                        SizeMBAsString = _selectedSize;
                    }

                    ValidatePartition("SelectedEspSize");
                    OnPropertyChanged("SelectedEspSize");
                }
            }
        }


        public List<string> EspPartitionSizeList
        {
            get
            {
                // Built once: the literal "Select" followed by
                // PartitionValidationHelper.ValidEspSizes, so index 0 is the placeholder that
                // SelectedEspSize skips.
                if (_espPartitionSizeList == null)
                {
                    _espPartitionSizeList = new List<string>() { "Select" };
                    _espPartitionSizeList.AddRange(PartitionValidationHelper.ValidEspSizes);
                }
                return _espPartitionSizeList;
            }
        }

		#endregion
		#region IsBootable
        public bool IsBootable
        {
            get
            {
                return _isBootable;
            }
            set
            {
                // Validated and notified only on an actual change.
                if (_isBootable != value)
                {
                    _isBootable = value;
                    ValidatePartition("IsBootable");
                    OnPropertyChanged("IsBootable");
                }
            }
        }
        #endregion

        #region Source
        public string Source
        {
            get
            {
                // Caption built from WimImageId and WimImageName. Those are auto-properties, so
                // changing them raises no notification for Source.
                return string.Format(Resources.c_PartitionHeadControl_ImageIndexText, WimImageId, WimImageName);
            }
        }
        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            get { return _error; }
        }

        public bool PageHasError
        {
            get
            {
                // True when the last validation left any per-column errors.
                return _errors != null && _errors.Count > 0;
            }
        }

        public string FirstError
        {
            get
            {
                // Shows the first line of Error and how many more lines follow. For example, three
                // lines "A", "B", "C" give "A +2". Returns an empty string when there is no error.
                if (!string.IsNullOrEmpty(_error))
                {
                    var errors = _error.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    if (errors.Length > 0)
                    {
                        if (errors.Length > 1)
                            return errors[0] + " +" + (errors.Length - 1);
                        else
                            return errors[0];
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Read once per bound property name. Raising Error, PageHasError and FirstError here
        /// refreshes the summary bindings after each query. Returns the column's message, or null
        /// when it has none.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                OnPropertyChanged("Error");
                OnPropertyChanged("PageHasError");
                OnPropertyChanged("FirstError");
                if (_errors != null && _errors.ContainsKey(columnName))
                    return _errors[columnName];
                else
                    return null;
            }
        }
        #endregion

        #region Private Methods

        #region Validate Partition
        private void ValidatePartition(string columnName)
        {
            ValidatePartition(columnName, false);
        }
        /// <summary>
        /// Overwrites both error fields on every call, so earlier errors disappear when the
        /// delegate reports success. Without a delegate, the partition is always treated as valid.
        /// </summary>
        private void ValidatePartition(string columnName, bool revalidating)
        {
            Dictionary<string, string> errors;
            if (ValidationCommand != null)
            {
                if (!ValidationCommand.Invoke(columnName, Index, revalidating, out errors))
                {
                    _error = GetErrorList(errors);
                    _errors = errors;
                }
                else
                {
                    _error = null;
                    _errors = null;
                }
            }
            else 
            {
                _error = null;
                _errors = null;
            }
        }

        /// <summary>
        /// A column's message may span several lines. The lines are split, de-duplicated across
        /// columns, rejoined with Environment.NewLine, and the final separator is cut off. For
        /// example, Size "A" plus "B" on two lines and Label "B" give "A" and "B" on two lines.
        /// </summary>
        private string GetErrorList(Dictionary<string, string> errors)
        {
            StringBuilder sb = new StringBuilder();
            var listErrors = errors.Values.SelectMany((error) => error.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            listErrors.Distinct().ToList().ForEach((e) => sb.AppendFormat("{0}{1}", e, Environment.NewLine));
            var content = sb.ToString();
            return content.Substring(0, content.LastIndexOf(Environment.NewLine));
        }
        #endregion

        /// <summary>
        /// Runs the delegate once with an empty column name and revalidating set. It then raises
        /// every bound property so each binding re-reads its value and, through the indexer, its
        /// error.
        /// </summary>
        public void ReValidate()
        {
            ValidatePartition(string.Empty, true);
            OnPropertyChanged("SizeUnit");
            OnPropertyChanged("SelectedPartionSizeUnit");
            OnPropertyChanged("SizeMBAsString");
            OnPropertyChanged("FileSystem");
            OnPropertyChanged("SelectedFileSystem");
            OnPropertyChanged("Label");
            OnPropertyChanged("Type");
            OnPropertyChanged("SelectedType");
            OnPropertyChanged("IfSizeChanges");
            OnPropertyChanged("SelectedIfSizeChanges");
            OnPropertyChanged("DriveLetter");
            OnPropertyChanged("SelectedEspSize");
            OnPropertyChanged("Function");
            OnPropertyChanged("SelectedFunction");            
            OnPropertyChanged("IsBootable");
        }

		#region Private Methods
        /// <summary>
        /// With roundUpAlways, any fractional part rounds toward positive infinity: 2.1 gives 3,
        /// 2.0 gives 2, -1.5 gives -1. Otherwise Math.Round applies its default to-even rule, so
        /// 2.5 gives 2. The only call, in SizeMBAsString, passes true.
        /// </summary>
        private int Round(float val, bool roundUpAlways)
        {
            if (roundUpAlways)
                return (Math.Floor(val) < val) // if decimal value is not 0
                    ? (int)Math.Floor(val) + 1
                    : (int)val;

            return (int)Math.Round(val, 0);
        }
        #endregion
        #endregion
    }
}
