/*
 * Supplies every user-interface string in the selected language by forwarding each L_ property to
 * one of seven TranslationText objects picked by the current language. A single instance, reached
 * through Instance, reads the starting language from the application settings, and setting
 * CurrentLanguage writes the choice back and raises PropertyChanged. Nothing is cached: each
 * getter indexes the table with the current language on every read, so a change takes effect on
 * the next read. The table order must match LanguageName, since the enum value is used directly as
 * the array index.
 */
using System;

namespace Excelogger
{
    /// <summary>
    /// The parameterless constructor is private by default, so Instance is the only way to obtain
    /// an object.
    /// </summary>
    public sealed class  Translation:System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Values run from English = 0 to Chinese = 6; LastLanguageIndex is an alias for Chinese,
        /// the highest valid index into text, and adds no eighth value.
        /// </summary>
        public enum LanguageName{English, French, Spanish, Italian, German, Japanese, Chinese, LastLanguageIndex=Chinese}
    
        /// <summary>
        /// One TranslationText per LanguageName, indexed by the enum's integer value; it is filled
        /// once in the constructor and only read afterwards.
        /// </summary>
        TranslationText[] text;
        /// <summary>
        /// Every getter relies on this holding 0 to 6; any other value makes indexing text throw
        /// IndexOutOfRangeException.
        /// </summary>
        LanguageName current_language;

        private static readonly Lazy<Translation> lazy =
            new Lazy<Translation>(() => new Translation());
        /// <summary>
        /// Built on first read by Lazy&lt;T&gt;, which runs the constructor at most once even under
        /// concurrent first access.
        /// </summary>
        public static Translation Instance { get { return lazy.Value; } }

        /// <summary>
        /// Raised only by the CurrentLanguage setter and only with the name "CurrentLanguage"; the
        /// L_ properties raise no notifications of their own.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        Translation()
        {
            // The stored integer is cast with no range check: a stored 3 selects Italian, while a
            // stored 9 becomes an unnamed enum value and later getters throw.
            current_language = (LanguageName)Properties.Settings.Default.DefaultLanguage;
            // Order must follow LanguageName, for example position 0 English and position 4
            // German, so a new language has to be added at the same position in both.
            text = new TranslationText[] 
            {
                new TranslationEnglish(),
                new TranslationFrench(),
                new TranslationSpanish(),
                new TranslationItalian(),
                new TranslationGerman(),
                new TranslationJapanese(),
                new TranslationChinese()
            };
        }

        public LanguageName CurrentLanguage
        {
            get { return current_language; }
            set
            {
                // Assigning the current value again does nothing: no settings write and no event.
                if (value != current_language)
                {
                    current_language = value;
                    // This sets the value on Properties.Settings.Default; this setter does not
                    // call Save.
                    Properties.Settings.Default.DefaultLanguage = (int)value;
                    // The check keeps a language change made before any listener subscribes from
                    // throwing NullReferenceException.
                    if (PropertyChanged != null)
                    {
                        // Listeners bound to L_ properties receive only this name, so they must
                        // re-read those properties themselves when it fires.
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentLanguage"));
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////// 
        // Property getters
        //
        public string L_Settings                   { get { return text[(int)current_language].L_Settings; } }
        /// <summary>
        /// Every getter in this block follows the same pattern: take text[(int)current_language]
        /// and return the matching member as is, with no fallback to another language.
        /// </summary>
        public string L_Avg                        { get { return text[(int)current_language].L_Avg; } }
        public string[] L_Types                    { get { return text[(int)current_language].L_Types; } }
        public string L_ChannelSettings            { get { return text[(int)current_language].L_ChannelSettings; } }
        public string L_PowerOptions               { get { return text[(int)current_language].L_PowerOptions; } }
        public string L_DateAndTime                { get { return text[(int)current_language].L_DateAndTime; } }
        public string L_Language                   { get { return text[(int)current_language].L_Language; } }
        public string[] L_Channels                 { get { return text[(int)current_language].L_Channels; } }
        public string[] L_CJs                      { get { return text[(int)current_language].L_CJs; } }
        public string L_InputType                  { get { return text[(int)current_language].L_InputType; } }
        public string L_ThermocoupleType           { get { return text[(int)current_language].L_ThermocoupleType; } }
        public string L_ColdJunction               { get { return text[(int)current_language].L_ColdJunction; } }
        public string L_Differential               { get { return text[(int)current_language].L_Differential; } }
        public string L_Correction                 { get { return text[(int)current_language].L_Correction; } }
        public string L_Alarms                     { get { return text[(int)current_language].L_Alarms; } }
        public string L_DisplayOptions             { get { return text[(int)current_language].L_DisplayOptions; } }
        public string L_UnfilteredTempEx           { get { return text[(int)current_language].L_UnfilteredTempEx; } }
        public string L_AverageTempEx              { get { return text[(int)current_language].L_AverageTempEx; } }
        public string L_DifferentialTempEx         { get { return text[(int)current_language].L_DifferentialTempEx; } }
        public string L_InternalCJ                 { get { return text[(int)current_language].L_InternalCJ; } }
        /// <summary>
        /// The language text is a composite format string: {0} receives the string
        /// Units.Instance.Format(0) returns and {1} receives Units.Instance.UnitString, both read
        /// again on every access.
        /// </summary>
        public string L_ExternalCJ                 { get { return String.Format(text[(int)current_language].L_ExternalCJ, Units.Instance.Format(0), Units.Instance.UnitString); } }
        /// <summary>
        /// String.Format with no arguments returns the template with doubled braces collapsed to
        /// single ones, and throws FormatException if the template contains a placeholder such as
        /// {0}.
        /// </summary>
        public string L_ExternalCJCH5              { get { return String.Format(text[(int)current_language].L_ExternalCJCH5); } }
        public string L_ExternalCJCH6              { get { return String.Format(text[(int)current_language].L_ExternalCJCH6); } }
        public string L_Logging                    { get { return text[(int)current_language].L_Logging; } }
        public string L_LoggingSettings            { get { return text[(int)current_language].L_LoggingSettings; } }
        public string L_StartLogging               { get { return text[(int)current_language].L_StartLogging; } }
        public string L_StopLogging                { get { return text[(int)current_language].L_StopLogging; } }
        public string L_SamplePeriod               { get { return text[(int)current_language].L_SamplePeriod; } }
        public string L_EnablePowerSaving          { get { return text[(int)current_language].L_EnablePowerSaving; } }
        public string L_IdleTime                   { get { return text[(int)current_language].L_IdleTime; } }
        public string L_CorrectionSpan             { get { return text[(int)current_language].L_CorrectionSpan; } }
        public string L_CorrectionOffset           { get { return text[(int)current_language].L_CorrectionOffset; } }
        public string L_BetweenChannels            { get { return text[(int)current_language].L_BetweenChannels; } }
        public string L_BetweenSamples             { get { return text[(int)current_language].L_BetweenSamples; } }
        public string L_SerialNo                   { get { return text[(int)current_language].L_SerialNo; } }
        public string L_Initialising               { get { return text[(int)current_language].L_Initialising; } }
        public string L_ConnectionList             { get { return text[(int)current_language].L_ConnectionList; } }
        public string L_NoDataLoggerFound          { get { return text[(int)current_language].L_NoDataLoggerFound; } }
        public string L_NoOfSamples                { get { return text[(int)current_language].L_NoOfSamples; } }
        public string L_SampledData                { get { return text[(int)current_language].L_SampledData; } }
        public string L_SampleNo                   { get { return text[(int)current_language].L_SampleNo; } }
        public string L_Date                       { get { return text[(int)current_language].L_Date; } }
        public string L_Time                       { get { return text[(int)current_language].L_Time; } }
        public string L_EnterZero                  { get { return text[(int)current_language].L_EnterZero; } }
        public string L_GraphOptions               { get { return text[(int)current_language].L_GraphOptions; } }
        public string L_GraphInterval              { get { return text[(int)current_language].L_GraphInterval; } }
        public string[] L_GraphIntervals           { get { return text[(int)current_language].L_GraphIntervals; } }
        public string L_GraphData                  { get { return text[(int)current_language].L_GraphData; } }
        public string L_ResetGraph                 { get { return text[(int)current_language].L_ResetGraph; } }
        public string L_XAxis                      { get { return text[(int)current_language].L_XAxis; } }
        public string L_Temperature                { get { return text[(int)current_language].L_Temperature; } }
        public string L_SaveError                  { get { return text[(int)current_language].L_SaveError; } }
        public string L_Voltage                    { get { return text[(int)current_language].L_Voltage; } }
        public string L_MeasureSimulate            { get { return text[(int)current_language].L_MeasureSimulate; } }
        public string L_Measure                    { get { return text[(int)current_language].L_Measure; } }
        public string L_Simulate                   { get { return text[(int)current_language].L_Simulate; } }
        public string L_Upload                     { get { return text[(int)current_language].L_Upload; } }
        public string L_Erase                      { get { return text[(int)current_language].L_Erase; } }
        public string L_Update                     { get { return text[(int)current_language].L_Update; } }
        public string L_ReadingFileSystemRoot      { get { return text[(int)current_language].L_ReadingFileSystemRoot; } }
        public string L_FailedToUpload             { get { return text[(int)current_language].L_FailedToUpload; } }
        public string L_UploadComplete             { get { return text[(int)current_language].L_UploadComplete; } }
        public string L_ReadingFile                { get { return text[(int)current_language].L_ReadingFile; } }
        public string L_NoFiles                    { get { return text[(int)current_language].L_NoFiles; } }
        public string L_FileSystemError            { get { return text[(int)current_language].L_FileSystemError; } }
        public string L_AreYouSure                 { get { return text[(int)current_language].L_AreYouSure; } }
        /// <summary>
        /// Date and time layout is delegated to the current language's object, so it can differ per
        /// language.
        /// </summary>
        public string L_FormatDateTime(DateTime now) { return text[(int)current_language].L_FormatDateTime(now); } 
        /// <summary>
        /// The range prompt is built by the current language's object from min, max and the
        /// caller's formatOutput.
        /// </summary>
        public string L_EnterRange(float min, float max, string formatOutput) { return text[(int)current_language].L_EnterRange(min, max, formatOutput); } 
    }
}
