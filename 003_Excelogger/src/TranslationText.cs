using System;

namespace Excelogger
{
    /// <summary>
    /// The screen texts of one language, read by Translation. Like OEM_Data, the fields are public
    /// and each language's constructor fills all of them.
    /// </summary>
    public class TranslationText
    {
        public string L_Settings;
        public string L_Avg;
        public string L_ChannelSettings;
        public string L_PowerOptions;
        public string L_DateAndTime;
        public string L_Language;
        public string L_InputType;
        public string L_ThermocoupleType;
        public string L_ColdJunction;
        public string L_Differential;
        public string L_Correction;
        public string L_Alarms;
        public string L_DisplayOptions;
        public string L_UnfilteredTempEx;
        public string L_AverageTempEx;
        public string L_DifferentialTempEx;
        public string L_InternalCJ;
        public string L_ExternalCJ;
        public string L_ExternalCJCH5;
        public string L_ExternalCJCH6;
        public string L_Logging;
        public string L_LoggingSettings;
        public string L_StartLogging;
        public string L_StopLogging;
        public string L_SamplePeriod;
        public string L_EnablePowerSaving;
        public string L_IdleTime;
        public string L_CorrectionSpan;
        public string L_CorrectionOffset;
        public string L_BetweenChannels;
        public string L_BetweenSamples;
        public string L_SerialNo;
        public string L_Initialising;
        public string L_ConnectionList;
        public string L_NoDataLoggerFound;
        public string L_NoOfSamples;
        public string L_SampledData;
        public string L_SampleNo;
        public string L_Date;
        public string L_Time;
        public string L_EnterZero;
        public string L_GraphOptions;
        public string L_GraphInterval;
        public string L_GraphData;
        public string L_ResetGraph;
        public string L_XAxis;
        public string L_Temperature;
        public string L_SaveError;
        public string L_Voltage;
        public string L_MeasureSimulate;
        public string L_Measure;
        public string L_Simulate;
        public string L_Upload;
        public string L_Erase;
        public string L_Update;
        public string L_ReadingFileSystemRoot;
        public string L_FailedToUpload;
        public string L_UploadComplete;
        public string L_ReadingFile;
        public string L_NoFiles;
        public string L_FileSystemError;
        public string L_AreYouSure;
        /// <summary>
        /// Indexed by the device's input-type code: 0 to 6 are the thermocouples K, J, T, N, E, R
        /// and S, 7 to 14 the resistance inputs.
        /// </summary>
        public string[] L_Types;
        public string[] L_Channels;
        /// <summary>
        /// The cold-junction choices that SetColdJunction accepts, 0 to 3.
        /// </summary>
        public string[] L_CJs;
        /// <summary>
        /// In the order of GraphInterval.GraphXIncrement.
        /// </summary>
        public string[] L_GraphIntervals;
        /// <summary>
        /// The range message, with {0} and {1} for the formatted minimum and maximum.
        /// </summary>
        public string L_EnterRangeText;
        public string L_DateTimeFormat;

        public string L_FormatDateTime(DateTime now)
        {
            return now.ToString(L_DateTimeFormat);
        }

        public string L_EnterRange(float min, float max, string formatOutput)
        {
            return String.Format(L_EnterRangeText, String.Format(formatOutput, min), String.Format(formatOutput, max));
        }

        /// <summary>
        /// The thermocouple letters in the language's pattern, then the resistance inputs.
        /// </summary>
        protected static string[] Types(string pattern)
        {
            string[] types = new string[15];
            string[] letters = { "K", "J", "T", "N", "E", "R", "S" };
            string[] resistances = { "Pt100 (2-wire)", "Pt100 (3-wire)", "Pt100 (4-wire)", "Pt500 (2-wire)", "Pt500 (3-wire)", "Pt1000 (2-wire)", "Pt1000 (3-wire)", "Pt1000 (4-wire)" };
            for (int i = 0; i < letters.Length; i++)
                types[i] = String.Format(pattern, letters[i]);
            resistances.CopyTo(types, letters.Length);
            return types;
        }

        protected static string[] Channels(string pattern)
        {
            string[] channels = new string[6];
            for (int i = 0; i < channels.Length; i++)
                channels[i] = String.Format(pattern, i + 1);
            return channels;
        }
    }

    public class TranslationEnglish : TranslationText
    {
        public TranslationEnglish()
        {
            L_Settings = "Settings";
            L_Avg = "Avg";
            L_ChannelSettings = "Channel settings";
            L_PowerOptions = "Power options";
            L_DateAndTime = "Date and time";
            L_Language = "Language";
            L_InputType = "Input type";
            L_ThermocoupleType = "Thermocouple type";
            L_ColdJunction = "Cold junction";
            L_Differential = "Differential";
            L_Correction = "Correction";
            L_Alarms = "Alarms";
            L_DisplayOptions = "Display options";
            L_UnfilteredTempEx = "Unfiltered temperature";
            L_AverageTempEx = "Average temperature";
            L_DifferentialTempEx = "Differential temperature";
            L_InternalCJ = "Internal cold junction";
            L_ExternalCJ = "External cold junction at {0} {1}";
            L_ExternalCJCH5 = "External cold junction on CH5";
            L_ExternalCJCH6 = "External cold junction on CH6";
            L_Logging = "Logging";
            L_LoggingSettings = "Logging settings";
            L_StartLogging = "Start logging";
            L_StopLogging = "Stop logging";
            L_SamplePeriod = "Sample period (s)";
            L_EnablePowerSaving = "Enable power saving";
            L_IdleTime = "Idle time (minutes)";
            L_CorrectionSpan = "Span";
            L_CorrectionOffset = "Offset";
            L_BetweenChannels = "Between channels";
            L_BetweenSamples = "Between samples";
            L_SerialNo = "Serial no.";
            L_Initialising = "Initialising...";
            L_ConnectionList = "Connect to a data logger";
            L_NoDataLoggerFound = "No data logger found";
            L_NoOfSamples = "Number of samples";
            L_SampledData = "Sampled data";
            L_SampleNo = "Sample no.";
            L_Date = "Date";
            L_Time = "Time";
            L_EnterZero = "Enter 0 to log until stopped";
            L_GraphOptions = "Graph options";
            L_GraphInterval = "Graph interval";
            L_GraphData = "Graph data";
            L_ResetGraph = "Reset graph";
            L_XAxis = "Time";
            L_Temperature = "Temperature";
            L_SaveError = "The file could not be saved";
            L_Voltage = "Voltage";
            L_MeasureSimulate = "Measure/simulate";
            L_Measure = "Measure";
            L_Simulate = "Simulate";
            L_Upload = "Upload";
            L_Erase = "Erase";
            L_Update = "Update";
            L_ReadingFileSystemRoot = "Reading file system root...";
            L_FailedToUpload = "Failed to upload";
            L_UploadComplete = "Upload complete";
            L_ReadingFile = "Reading file";
            L_NoFiles = "No files";
            L_FileSystemError = "File system error";
            L_AreYouSure = "Are you sure?";
            L_EnterRangeText = "Please enter a value from {0} to {1}.";
            L_DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            L_Types = Types("Type {0}");
            L_Channels = Channels("Channel {0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1 second", "10 seconds", "30 seconds", "1 minute", "10 minutes", "30 minutes", "1 hour" };
        }
    }

    public class TranslationFrench : TranslationText
    {
        public TranslationFrench()
        {
            L_Settings = "Paramètres";
            L_Avg = "Moy";
            L_ChannelSettings = "Paramètres de la voie";
            L_PowerOptions = "Options d'alimentation";
            L_DateAndTime = "Date et heure";
            L_Language = "Langue";
            L_InputType = "Type d'entrée";
            L_ThermocoupleType = "Type de thermocouple";
            L_ColdJunction = "Soudure froide";
            L_Differential = "Différentiel";
            L_Correction = "Correction";
            L_Alarms = "Alarmes";
            L_DisplayOptions = "Options d'affichage";
            L_UnfilteredTempEx = "Température non filtrée";
            L_AverageTempEx = "Température moyenne";
            L_DifferentialTempEx = "Température différentielle";
            L_InternalCJ = "Soudure froide interne";
            L_ExternalCJ = "Soudure froide externe à {0} {1}";
            L_ExternalCJCH5 = "Soudure froide externe sur CH5";
            L_ExternalCJCH6 = "Soudure froide externe sur CH6";
            L_Logging = "Enregistrement";
            L_LoggingSettings = "Paramètres d'enregistrement";
            L_StartLogging = "Démarrer l'enregistrement";
            L_StopLogging = "Arrêter l'enregistrement";
            L_SamplePeriod = "Période d'échantillonnage (s)";
            L_EnablePowerSaving = "Activer l'économie d'énergie";
            L_IdleTime = "Temps d'inactivité (minutes)";
            L_CorrectionSpan = "Gain";
            L_CorrectionOffset = "Décalage";
            L_BetweenChannels = "Entre voies";
            L_BetweenSamples = "Entre échantillons";
            L_SerialNo = "N° de série";
            L_Initialising = "Initialisation...";
            L_ConnectionList = "Connexion à un enregistreur";
            L_NoDataLoggerFound = "Aucun enregistreur trouvé";
            L_NoOfSamples = "Nombre d'échantillons";
            L_SampledData = "Données échantillonnées";
            L_SampleNo = "N° d'échantillon";
            L_Date = "Date";
            L_Time = "Heure";
            L_EnterZero = "Entrez 0 pour enregistrer jusqu'à l'arrêt";
            L_GraphOptions = "Options du graphique";
            L_GraphInterval = "Intervalle du graphique";
            L_GraphData = "Données du graphique";
            L_ResetGraph = "Réinitialiser le graphique";
            L_XAxis = "Temps";
            L_Temperature = "Température";
            L_SaveError = "Le fichier n'a pas pu être enregistré";
            L_Voltage = "Tension";
            L_MeasureSimulate = "Mesure/simulation";
            L_Measure = "Mesure";
            L_Simulate = "Simulation";
            L_Upload = "Télécharger";
            L_Erase = "Effacer";
            L_Update = "Mettre à jour";
            L_ReadingFileSystemRoot = "Lecture de la racine du système de fichiers...";
            L_FailedToUpload = "Échec du téléchargement";
            L_UploadComplete = "Téléchargement terminé";
            L_ReadingFile = "Lecture du fichier";
            L_NoFiles = "Aucun fichier";
            L_FileSystemError = "Erreur du système de fichiers";
            L_AreYouSure = "Êtes-vous sûr ?";
            L_EnterRangeText = "Veuillez entrer une valeur de {0} à {1}.";
            L_DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            L_Types = Types("Type {0}");
            L_Channels = Channels("Voie {0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1 seconde", "10 secondes", "30 secondes", "1 minute", "10 minutes", "30 minutes", "1 heure" };
        }
    }

    public class TranslationSpanish : TranslationText
    {
        public TranslationSpanish()
        {
            L_Settings = "Configuración";
            L_Avg = "Prom";
            L_ChannelSettings = "Configuración del canal";
            L_PowerOptions = "Opciones de energía";
            L_DateAndTime = "Fecha y hora";
            L_Language = "Idioma";
            L_InputType = "Tipo de entrada";
            L_ThermocoupleType = "Tipo de termopar";
            L_ColdJunction = "Unión fría";
            L_Differential = "Diferencial";
            L_Correction = "Corrección";
            L_Alarms = "Alarmas";
            L_DisplayOptions = "Opciones de visualización";
            L_UnfilteredTempEx = "Temperatura sin filtrar";
            L_AverageTempEx = "Temperatura media";
            L_DifferentialTempEx = "Temperatura diferencial";
            L_InternalCJ = "Unión fría interna";
            L_ExternalCJ = "Unión fría externa a {0} {1}";
            L_ExternalCJCH5 = "Unión fría externa en CH5";
            L_ExternalCJCH6 = "Unión fría externa en CH6";
            L_Logging = "Registro";
            L_LoggingSettings = "Configuración del registro";
            L_StartLogging = "Iniciar registro";
            L_StopLogging = "Detener registro";
            L_SamplePeriod = "Periodo de muestreo (s)";
            L_EnablePowerSaving = "Activar ahorro de energía";
            L_IdleTime = "Tiempo de inactividad (minutos)";
            L_CorrectionSpan = "Ganancia";
            L_CorrectionOffset = "Desplazamiento";
            L_BetweenChannels = "Entre canales";
            L_BetweenSamples = "Entre muestras";
            L_SerialNo = "N.º de serie";
            L_Initialising = "Inicializando...";
            L_ConnectionList = "Conectar a un registrador";
            L_NoDataLoggerFound = "No se encontró ningún registrador";
            L_NoOfSamples = "Número de muestras";
            L_SampledData = "Datos muestreados";
            L_SampleNo = "N.º de muestra";
            L_Date = "Fecha";
            L_Time = "Hora";
            L_EnterZero = "Introduzca 0 para registrar hasta detener";
            L_GraphOptions = "Opciones del gráfico";
            L_GraphInterval = "Intervalo del gráfico";
            L_GraphData = "Datos del gráfico";
            L_ResetGraph = "Restablecer gráfico";
            L_XAxis = "Tiempo";
            L_Temperature = "Temperatura";
            L_SaveError = "No se pudo guardar el archivo";
            L_Voltage = "Tensión";
            L_MeasureSimulate = "Medir/simular";
            L_Measure = "Medir";
            L_Simulate = "Simular";
            L_Upload = "Descargar";
            L_Erase = "Borrar";
            L_Update = "Actualizar";
            L_ReadingFileSystemRoot = "Leyendo la raíz del sistema de archivos...";
            L_FailedToUpload = "Error en la descarga";
            L_UploadComplete = "Descarga completada";
            L_ReadingFile = "Leyendo archivo";
            L_NoFiles = "No hay archivos";
            L_FileSystemError = "Error del sistema de archivos";
            L_AreYouSure = "¿Está seguro?";
            L_EnterRangeText = "Introduzca un valor de {0} a {1}.";
            L_DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            L_Types = Types("Tipo {0}");
            L_Channels = Channels("Canal {0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1 segundo", "10 segundos", "30 segundos", "1 minuto", "10 minutos", "30 minutos", "1 hora" };
        }
    }

    public class TranslationItalian : TranslationText
    {
        public TranslationItalian()
        {
            L_Settings = "Impostazioni";
            L_Avg = "Media";
            L_ChannelSettings = "Impostazioni del canale";
            L_PowerOptions = "Opzioni di alimentazione";
            L_DateAndTime = "Data e ora";
            L_Language = "Lingua";
            L_InputType = "Tipo di ingresso";
            L_ThermocoupleType = "Tipo di termocoppia";
            L_ColdJunction = "Giunto freddo";
            L_Differential = "Differenziale";
            L_Correction = "Correzione";
            L_Alarms = "Allarmi";
            L_DisplayOptions = "Opzioni di visualizzazione";
            L_UnfilteredTempEx = "Temperatura non filtrata";
            L_AverageTempEx = "Temperatura media";
            L_DifferentialTempEx = "Temperatura differenziale";
            L_InternalCJ = "Giunto freddo interno";
            L_ExternalCJ = "Giunto freddo esterno a {0} {1}";
            L_ExternalCJCH5 = "Giunto freddo esterno su CH5";
            L_ExternalCJCH6 = "Giunto freddo esterno su CH6";
            L_Logging = "Registrazione";
            L_LoggingSettings = "Impostazioni di registrazione";
            L_StartLogging = "Avvia registrazione";
            L_StopLogging = "Arresta registrazione";
            L_SamplePeriod = "Periodo di campionamento (s)";
            L_EnablePowerSaving = "Attiva risparmio energetico";
            L_IdleTime = "Tempo di inattività (minuti)";
            L_CorrectionSpan = "Guadagno";
            L_CorrectionOffset = "Offset";
            L_BetweenChannels = "Tra canali";
            L_BetweenSamples = "Tra campioni";
            L_SerialNo = "N. di serie";
            L_Initialising = "Inizializzazione...";
            L_ConnectionList = "Connessione a un registratore";
            L_NoDataLoggerFound = "Nessun registratore trovato";
            L_NoOfSamples = "Numero di campioni";
            L_SampledData = "Dati campionati";
            L_SampleNo = "N. campione";
            L_Date = "Data";
            L_Time = "Ora";
            L_EnterZero = "Inserire 0 per registrare fino all'arresto";
            L_GraphOptions = "Opzioni del grafico";
            L_GraphInterval = "Intervallo del grafico";
            L_GraphData = "Dati del grafico";
            L_ResetGraph = "Azzera grafico";
            L_XAxis = "Tempo";
            L_Temperature = "Temperatura";
            L_SaveError = "Impossibile salvare il file";
            L_Voltage = "Tensione";
            L_MeasureSimulate = "Misura/simula";
            L_Measure = "Misura";
            L_Simulate = "Simula";
            L_Upload = "Scarica";
            L_Erase = "Cancella";
            L_Update = "Aggiorna";
            L_ReadingFileSystemRoot = "Lettura della radice del file system...";
            L_FailedToUpload = "Scaricamento non riuscito";
            L_UploadComplete = "Scaricamento completato";
            L_ReadingFile = "Lettura del file";
            L_NoFiles = "Nessun file";
            L_FileSystemError = "Errore del file system";
            L_AreYouSure = "Sei sicuro?";
            L_EnterRangeText = "Inserire un valore da {0} a {1}.";
            L_DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            L_Types = Types("Tipo {0}");
            L_Channels = Channels("Canale {0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1 secondo", "10 secondi", "30 secondi", "1 minuto", "10 minuti", "30 minuti", "1 ora" };
        }
    }

    public class TranslationGerman : TranslationText
    {
        public TranslationGerman()
        {
            L_Settings = "Einstellungen";
            L_Avg = "Mittel";
            L_ChannelSettings = "Kanaleinstellungen";
            L_PowerOptions = "Energieoptionen";
            L_DateAndTime = "Datum und Uhrzeit";
            L_Language = "Sprache";
            L_InputType = "Eingangstyp";
            L_ThermocoupleType = "Thermoelementtyp";
            L_ColdJunction = "Vergleichsstelle";
            L_Differential = "Differenz";
            L_Correction = "Korrektur";
            L_Alarms = "Alarme";
            L_DisplayOptions = "Anzeigeoptionen";
            L_UnfilteredTempEx = "Ungefilterte Temperatur";
            L_AverageTempEx = "Mittlere Temperatur";
            L_DifferentialTempEx = "Differenztemperatur";
            L_InternalCJ = "Interne Vergleichsstelle";
            L_ExternalCJ = "Externe Vergleichsstelle bei {0} {1}";
            L_ExternalCJCH5 = "Externe Vergleichsstelle an CH5";
            L_ExternalCJCH6 = "Externe Vergleichsstelle an CH6";
            L_Logging = "Aufzeichnung";
            L_LoggingSettings = "Aufzeichnungseinstellungen";
            L_StartLogging = "Aufzeichnung starten";
            L_StopLogging = "Aufzeichnung beenden";
            L_SamplePeriod = "Abtastintervall (s)";
            L_EnablePowerSaving = "Energiesparen aktivieren";
            L_IdleTime = "Leerlaufzeit (Minuten)";
            L_CorrectionSpan = "Steigung";
            L_CorrectionOffset = "Offset";
            L_BetweenChannels = "Zwischen Kanälen";
            L_BetweenSamples = "Zwischen Messwerten";
            L_SerialNo = "Seriennr.";
            L_Initialising = "Initialisierung...";
            L_ConnectionList = "Mit einem Datenlogger verbinden";
            L_NoDataLoggerFound = "Kein Datenlogger gefunden";
            L_NoOfSamples = "Anzahl der Messwerte";
            L_SampledData = "Messdaten";
            L_SampleNo = "Messwert Nr.";
            L_Date = "Datum";
            L_Time = "Uhrzeit";
            L_EnterZero = "0 eingeben, um bis zum Stopp aufzuzeichnen";
            L_GraphOptions = "Diagrammoptionen";
            L_GraphInterval = "Diagrammintervall";
            L_GraphData = "Diagrammdaten";
            L_ResetGraph = "Diagramm zurücksetzen";
            L_XAxis = "Zeit";
            L_Temperature = "Temperatur";
            L_SaveError = "Die Datei konnte nicht gespeichert werden";
            L_Voltage = "Spannung";
            L_MeasureSimulate = "Messen/Simulieren";
            L_Measure = "Messen";
            L_Simulate = "Simulieren";
            L_Upload = "Hochladen";
            L_Erase = "Löschen";
            L_Update = "Aktualisieren";
            L_ReadingFileSystemRoot = "Dateisystem-Stamm wird gelesen...";
            L_FailedToUpload = "Hochladen fehlgeschlagen";
            L_UploadComplete = "Hochladen abgeschlossen";
            L_ReadingFile = "Datei wird gelesen";
            L_NoFiles = "Keine Dateien";
            L_FileSystemError = "Dateisystemfehler";
            L_AreYouSure = "Sind Sie sicher?";
            L_EnterRangeText = "Bitte einen Wert von {0} bis {1} eingeben.";
            L_DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
            L_Types = Types("Typ {0}");
            L_Channels = Channels("Kanal {0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1 Sekunde", "10 Sekunden", "30 Sekunden", "1 Minute", "10 Minuten", "30 Minuten", "1 Stunde" };
        }
    }

    public class TranslationJapanese : TranslationText
    {
        public TranslationJapanese()
        {
            L_Settings = "設定";
            L_Avg = "平均";
            L_ChannelSettings = "チャンネル設定";
            L_PowerOptions = "電源オプション";
            L_DateAndTime = "日付と時刻";
            L_Language = "言語";
            L_InputType = "入力タイプ";
            L_ThermocoupleType = "熱電対タイプ";
            L_ColdJunction = "冷接点";
            L_Differential = "差分";
            L_Correction = "補正";
            L_Alarms = "アラーム";
            L_DisplayOptions = "表示オプション";
            L_UnfilteredTempEx = "フィルタなし温度";
            L_AverageTempEx = "平均温度";
            L_DifferentialTempEx = "差分温度";
            L_InternalCJ = "内部冷接点";
            L_ExternalCJ = "外部冷接点 {0} {1}";
            L_ExternalCJCH5 = "CH5の外部冷接点";
            L_ExternalCJCH6 = "CH6の外部冷接点";
            L_Logging = "記録";
            L_LoggingSettings = "記録設定";
            L_StartLogging = "記録開始";
            L_StopLogging = "記録停止";
            L_SamplePeriod = "サンプリング周期 (秒)";
            L_EnablePowerSaving = "省電力を有効にする";
            L_IdleTime = "アイドル時間 (分)";
            L_CorrectionSpan = "スパン";
            L_CorrectionOffset = "オフセット";
            L_BetweenChannels = "チャンネル間";
            L_BetweenSamples = "サンプル間";
            L_SerialNo = "シリアル番号";
            L_Initialising = "初期化中...";
            L_ConnectionList = "データロガーに接続";
            L_NoDataLoggerFound = "データロガーが見つかりません";
            L_NoOfSamples = "サンプル数";
            L_SampledData = "サンプリングデータ";
            L_SampleNo = "サンプル番号";
            L_Date = "日付";
            L_Time = "時刻";
            L_EnterZero = "停止するまで記録するには0を入力";
            L_GraphOptions = "グラフオプション";
            L_GraphInterval = "グラフ間隔";
            L_GraphData = "グラフデータ";
            L_ResetGraph = "グラフをリセット";
            L_XAxis = "時間";
            L_Temperature = "温度";
            L_SaveError = "ファイルを保存できませんでした";
            L_Voltage = "電圧";
            L_MeasureSimulate = "測定/シミュレーション";
            L_Measure = "測定";
            L_Simulate = "シミュレーション";
            L_Upload = "アップロード";
            L_Erase = "消去";
            L_Update = "更新";
            L_ReadingFileSystemRoot = "ファイルシステムのルートを読み込み中...";
            L_FailedToUpload = "アップロードに失敗しました";
            L_UploadComplete = "アップロード完了";
            L_ReadingFile = "ファイルを読み込み中";
            L_NoFiles = "ファイルがありません";
            L_FileSystemError = "ファイルシステムエラー";
            L_AreYouSure = "よろしいですか?";
            L_EnterRangeText = "{0}から{1}までの値を入力してください。";
            L_DateTimeFormat = "yyyy/MM/dd HH:mm:ss";
            L_Types = Types("{0}タイプ");
            L_Channels = Channels("チャンネル{0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1秒", "10秒", "30秒", "1分", "10分", "30分", "1時間" };
        }
    }

    public class TranslationChinese : TranslationText
    {
        public TranslationChinese()
        {
            L_Settings = "设置";
            L_Avg = "平均";
            L_ChannelSettings = "通道设置";
            L_PowerOptions = "电源选项";
            L_DateAndTime = "日期和时间";
            L_Language = "语言";
            L_InputType = "输入类型";
            L_ThermocoupleType = "热电偶类型";
            L_ColdJunction = "冷端";
            L_Differential = "差值";
            L_Correction = "校正";
            L_Alarms = "报警";
            L_DisplayOptions = "显示选项";
            L_UnfilteredTempEx = "未滤波温度";
            L_AverageTempEx = "平均温度";
            L_DifferentialTempEx = "差值温度";
            L_InternalCJ = "内部冷端";
            L_ExternalCJ = "外部冷端 {0} {1}";
            L_ExternalCJCH5 = "CH5外部冷端";
            L_ExternalCJCH6 = "CH6外部冷端";
            L_Logging = "记录";
            L_LoggingSettings = "记录设置";
            L_StartLogging = "开始记录";
            L_StopLogging = "停止记录";
            L_SamplePeriod = "采样周期 (秒)";
            L_EnablePowerSaving = "启用省电";
            L_IdleTime = "空闲时间 (分钟)";
            L_CorrectionSpan = "量程";
            L_CorrectionOffset = "偏移";
            L_BetweenChannels = "通道之间";
            L_BetweenSamples = "采样之间";
            L_SerialNo = "序列号";
            L_Initialising = "正在初始化...";
            L_ConnectionList = "连接数据记录器";
            L_NoDataLoggerFound = "未找到数据记录器";
            L_NoOfSamples = "采样数";
            L_SampledData = "采样数据";
            L_SampleNo = "采样号";
            L_Date = "日期";
            L_Time = "时间";
            L_EnterZero = "输入0表示一直记录到停止";
            L_GraphOptions = "图表选项";
            L_GraphInterval = "图表间隔";
            L_GraphData = "图表数据";
            L_ResetGraph = "重置图表";
            L_XAxis = "时间";
            L_Temperature = "温度";
            L_SaveError = "无法保存文件";
            L_Voltage = "电压";
            L_MeasureSimulate = "测量/模拟";
            L_Measure = "测量";
            L_Simulate = "模拟";
            L_Upload = "上传";
            L_Erase = "擦除";
            L_Update = "更新";
            L_ReadingFileSystemRoot = "正在读取文件系统根目录...";
            L_FailedToUpload = "上传失败";
            L_UploadComplete = "上传完成";
            L_ReadingFile = "正在读取文件";
            L_NoFiles = "没有文件";
            L_FileSystemError = "文件系统错误";
            L_AreYouSure = "确定吗?";
            L_EnterRangeText = "请输入{0}到{1}之间的值。";
            L_DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            L_Types = Types("{0}型");
            L_Channels = Channels("通道{0}");
            L_CJs = new string[] { L_InternalCJ, L_ExternalCJ, L_ExternalCJCH5, L_ExternalCJCH6 };
            L_GraphIntervals = new string[] { "1秒", "10秒", "30秒", "1分钟", "10分钟", "30分钟", "1小时" };
        }
    }
}
