namespace VisionExchangeApp.Properties {
    using System;
    using System.Reflection;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VisionExchangeApp.Properties.Resources", typeof(Resources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ButtonBack {
            get {
                return ResourceManager.GetString("ButtonBack", resourceCulture);
            }
        }
        
        internal static string ButtonDownload {
            get {
                return ResourceManager.GetString("ButtonDownload", resourceCulture);
            }
        }
        
        internal static string ButtonExit {
            get {
                return ResourceManager.GetString("ButtonExit", resourceCulture);
            }
        }
        
        internal static string ButtonFullScreen {
            get {
                return ResourceManager.GetString("ButtonFullScreen", resourceCulture);
            }
        }
        
        internal static string ButtonLogin {
            get {
                return ResourceManager.GetString("ButtonLogin", resourceCulture);
            }
        }
        
        internal static string ButtonMainView {
            get {
                return ResourceManager.GetString("ButtonMainView", resourceCulture);
            }
        }
        
        internal static string ButtonShow {
            get {
                return ResourceManager.GetString("ButtonShow", resourceCulture);
            }
        }
        
        internal static string ButtonUpdate {
            get {
                return ResourceManager.GetString("ButtonUpdate", resourceCulture);
            }
        }
        
        internal static string CheckBoxAutoSearch {
            get {
                return ResourceManager.GetString("CheckBoxAutoSearch", resourceCulture);
            }
        }
        
        internal static string LabelDownload {
            get {
                return ResourceManager.GetString("LabelDownload", resourceCulture);
            }
        }
        
        internal static string LabelFailedToDownloadSnapshot {
            get {
                return ResourceManager.GetString("LabelFailedToDownloadSnapshot", resourceCulture);
            }
        }
        
        internal static string LabelFailedToGetSnapshotlist {
            get {
                return ResourceManager.GetString("LabelFailedToGetSnapshotlist", resourceCulture);
            }
        }
        
        internal static string LabelHome {
            get {
                return ResourceManager.GetString("LabelHome", resourceCulture);
            }
        }
        
        internal static string LabelIPAddress {
            get {
                return ResourceManager.GetString("LabelIPAddress", resourceCulture);
            }
        }
        
        internal static string LabelDomainName {
            get {
                return ResourceManager.GetString("LabelDomainName", resourceCulture);
            }
        }
        
        internal static string LabelLogin {
            get {
                return ResourceManager.GetString("LabelLogin", resourceCulture);
            }
        }
        
        internal static string LabelLoginFailed {
            get {
                return ResourceManager.GetString("LabelLoginFailed", resourceCulture);
            }
        }
        
        internal static string LabelMirroring {
            get {
                return ResourceManager.GetString("LabelMirroring", resourceCulture);
            }
        }
        
        internal static string LabelMirroringState {
            get {
                return ResourceManager.GetString("LabelMirroringState", resourceCulture);
            }
        }
        
        internal static string LabelMirroringSWMode {
            get {
                return ResourceManager.GetString("LabelMirroringSWMode", resourceCulture);
            }
        }
        
        internal static string LabelNoSnapshotIsSelected {
            get {
                return ResourceManager.GetString("LabelNoSnapshotIsSelected", resourceCulture);
            }
        }
        
        internal static string LabelPasscode {
            get {
                return ResourceManager.GetString("LabelPasscode", resourceCulture);
            }
        }
        
        internal static string LabelQuickControl {
            get {
                return ResourceManager.GetString("LabelQuickControl", resourceCulture);
            }
        }
        
        internal static string LabelSelectAll {
            get {
                return ResourceManager.GetString("LabelSelectAll", resourceCulture);
            }
        }
        
        internal static string LabelSetting {
            get {
                return ResourceManager.GetString("LabelSetting", resourceCulture);
            }
        }
        
        internal static string LabelSnapshotListIsEmpty {
            get {
                return ResourceManager.GetString("LabelSnapshotListIsEmpty", resourceCulture);
            }
        }
        
        internal static string LabelUserName {
            get {
                return ResourceManager.GetString("LabelUserName", resourceCulture);
            }
        }

        internal static string LabelDomainLoginMode {
            get {
                return ResourceManager.GetString("LabelDomainLoginMode", resourceCulture);
            }
        }

        internal static string LabelUserToken {
            get {
                return ResourceManager.GetString("LabelUserToken", resourceCulture);
            }
        }

        internal static string LabelUserTokenAuthentication {
            get {
                return ResourceManager.GetString("LabelUserTokenAuthentication", resourceCulture);
            }
        }

        internal static string TextBlockControl {
            get {
                return ResourceManager.GetString("TextBlockControl", resourceCulture);
            }
        }
        
        internal static string TextBlockDisconnected {
            get {
                return ResourceManager.GetString("TextBlockDisconnected", resourceCulture);
            }
        }
        
        internal static string TextBlockDownload {
            get {
                return ResourceManager.GetString("TextBlockDownload", resourceCulture);
            }
        }
        
        internal static string TextBlockDownloadFailed {
            get {
                return ResourceManager.GetString("TextBlockDownloadFailed", resourceCulture);
            }
        }
        
        internal static string TextBlockFailedToGetSnapshotList {
            get {
                return ResourceManager.GetString("TextBlockFailedToGetSnapshotList", resourceCulture);
            }
        }
        
        internal static string TextBlockMirroring {
            get {
                return ResourceManager.GetString("TextBlockMirroring", resourceCulture);
            }
        }
        
        internal static string TextBlockNoSnapshot {
            get {
                return ResourceManager.GetString("TextBlockNoSnapshot", resourceCulture);
            }
        }
        
        internal static string TextBlockProtocolVersionMismatch {
            get {
                return ResourceManager.GetString("TextBlockProtocolVersionMismatch", resourceCulture);
            }
        }
        
        internal static string TextBlockSessionClosed {
            get {
                return ResourceManager.GetString("TextBlockSessionClosed", resourceCulture);
            }
        }
        
        internal static string TextInvalidIPAddress {
            get {
                return ResourceManager.GetString("TextInvalidIPAddress", resourceCulture);
            }
        }

        internal static string TextInvalidIPAddressInDomainMode {
            get {
                return ResourceManager.GetString("TextInvalidIPAddressInDomainMode", resourceCulture);
            }
        }
        
        internal static string TextInvalidPasscode {
            get {
                return ResourceManager.GetString("TextInvalidPasscode", resourceCulture);
            }
        }

        internal static string TextMirrorConnectFail {
            get {
                return ResourceManager.GetString("TextMirrorConnectFail", resourceCulture);
            }
        }

        internal static string TextInvalidUserToken {
            get {
                return ResourceManager.GetString("TextInvalidUserToken", resourceCulture);
            }
        }

        internal static string TextInvalidNotFindAllRooms {
            get {
                return ResourceManager.GetString("TextInvalidNotFindAllRooms", resourceCulture);
            }
        }

        internal static string TextInvalidRoomNameLength {
            get {
                return ResourceManager.GetString("TextInvalidRoomNameLength", resourceCulture);
            }
        }

        internal static string TextNoInternetAccess {
            get {
                return ResourceManager.GetString("TextNoInternetAccess", resourceCulture);
            }
        }
        
        internal static string LabelError {
            get {
                return ResourceManager.GetString("LabelError", resourceCulture);
            }
        }
        
        internal static string LabelAboutThisApp {
            get {
                return ResourceManager.GetString("LabelAboutThisApp", resourceCulture);
            }
        }
        
        internal static string LabelHelp {
            get {
                return ResourceManager.GetString("LabelHelp", resourceCulture);
            }
        }
        
        internal static string LabelPrivacyPolicy {
            get {
                return ResourceManager.GetString("LabelPrivacyPolicy", resourceCulture);
            }
        }

        internal static string LabelSoftwareLicenseAgreement {
            get {
                return ResourceManager.GetString("LabelSoftwareLicenseAgreement", resourceCulture);
            }
        }

        internal static string LabelName {
            get {
                return ResourceManager.GetString("LabelName", resourceCulture);
            }
        }

        internal static string LabelVersion {
            get {
                return ResourceManager.GetString("LabelVersion", resourceCulture);
            }
        }

        internal static string LabelOSSLicense {
            get {
                return ResourceManager.GetString("LabelOSSLicense", resourceCulture);
            }
        }
        
        internal static string LabelDisclaimer {
            get {
                return ResourceManager.GetString("LabelDisclaimer", resourceCulture);
            }
        }

        internal static string ButtonAgree {
            get {
                return ResourceManager.GetString("ButtonAgree", resourceCulture);
            }
        }

        internal static string LabelDownloading {
            get {
                return ResourceManager.GetString("LabelDownloading", resourceCulture);
            }
        }

        internal static string LabelLoading {
            get {
                return ResourceManager.GetString("LabelLoading", resourceCulture);
            }
        }

        internal static string ButtonHistory {
            get {
                return ResourceManager.GetString("ButtonHistory", resourceCulture);
            }
        }

        internal static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        internal static string LabelLicenseAgreementDescription {
            get {
                return ResourceManager.GetString("LabelLicenseAgreementDescription", resourceCulture);
            }
        }

        internal static string ButtonOpen {
            get {
                return ResourceManager.GetString("ButtonOpen", resourceCulture);
            }
        }

        internal static string ButtonAdd {
            get {
                return ResourceManager.GetString("ButtonAdd", resourceCulture);
            }
        }

        internal static string ButtonEdit {
            get {
                return ResourceManager.GetString("ButtonEdit", resourceCulture);
            }
        }

        internal static string ButtonDelete {
            get {
                return ResourceManager.GetString("ButtonDelete", resourceCulture);
            }
        }
        
        internal static string ButtonCloseSession {
            get {
                return ResourceManager.GetString("ButtonCloseSession", resourceCulture);
            }
        }
        
        internal static string ButtonShutdown {
            get {
                return ResourceManager.GetString("ButtonShutdown", resourceCulture);
            }
        }

        internal static string LabelAppName {
            get {
                return ResourceManager.GetString("LabelAppName", resourceCulture);
            }
        }

        internal static string LabelMirroringAudioDesc {
            get {
                return ResourceManager.GetString("LabelMirroringAudioDesc", resourceCulture);
            }
        }

        internal static string ButtonWebMirroring {
            get {
                return ResourceManager.GetString("ButtonWebMirroring", resourceCulture);
            }
        }

        internal static string LabelLogout {
            get {
                return ResourceManager.GetString("LabelLogout", resourceCulture);
            }
        }

        internal static string LabelConfirmLogout {
            get {
                return ResourceManager.GetString("LabelConfirmLogout", resourceCulture);
            }
        }

        internal static string ButtonPdfMirroring {
            get {
                return ResourceManager.GetString("ButtonPdfMirroring", resourceCulture);
            }
        }

        internal static string ButtonPhotoMirroring {
            get {
                return ResourceManager.GetString("ButtonPhotoMirroring", resourceCulture);
            }
        }

        internal static string ButtonClose {
            get {
                return ResourceManager.GetString("ButtonClose", resourceCulture);
            }
        }

        internal static string LabelWeb {
            get {
                return ResourceManager.GetString("LabelWeb", resourceCulture);
            }
        }

        internal static string LabelPDF {
            get {
                return ResourceManager.GetString("LabelPDF", resourceCulture);
            }
        }

        internal static string LabelPhoto {
            get {
                return ResourceManager.GetString("LabelPhoto", resourceCulture);
            }
        }

        internal static string LabelSourceList {
            get {
                return ResourceManager.GetString("LabelSourceList", resourceCulture);
            }
        }

        internal static string TextPowerSavedSessionClosed {
            get {
                return ResourceManager.GetString("TextPowerSavedSessionClosed", resourceCulture);
            }
        }

        internal static string LabelPauseMirroring {
            get {
                return ResourceManager.GetString("LabelPauseMirroring", resourceCulture);
            }
        }

        internal static string LabelInformation {
            get {
                return ResourceManager.GetString("LabelInformation", resourceCulture);
            }
        }

        internal static string LabelWebLoadErrorTitle {
            get {
                return ResourceManager.GetString("LabelWebLoadErrorTitle", resourceCulture);
            }
        }

        internal static string LabelPdfDeleteTitle {
            get {
                return ResourceManager.GetString("LabelPdfDeleteTitle", resourceCulture);
            }
        }

        internal static string ButtonOK {
            get {
                return ResourceManager.GetString("ButtonOK", resourceCulture);
            }
        }

        internal static string LabelEnterBackgroundNotification {
            get {
                return ResourceManager.GetString("LabelEnterBackgroundNotification", resourceCulture);
            }
        }

        internal static string LabelDisconnectedNotification {
            get {
                return ResourceManager.GetString("LabelDisconnectedNotification", resourceCulture);
            }
        }

        internal static string ButtonDone {
            get {
                return ResourceManager.GetString("ButtonDone", resourceCulture);
            }
        }

        internal static string ButtonDownloadCompleted {
            get {
                return ResourceManager.GetString("ButtonDownloadCompleted", resourceCulture);
            }
        }

        internal static string LabelHowToBroadcast {
            get {
                return ResourceManager.GetString("LabelHowToBroadcast", resourceCulture);
            }
        }

        internal static string LabelInitialStep1 {
            get {
                return ResourceManager.GetString("LabelInitialStep1", resourceCulture);
            }
        }

        internal static string LabelInitialStep2 {
            get {
                return ResourceManager.GetString("LabelInitialStep2", resourceCulture);
            }
        }

        internal static string LabelInitialStep3 {
            get {
                return ResourceManager.GetString("LabelInitialStep3", resourceCulture);
            }
        }

        internal static string LabelMirroringStep1 {
            get {
                return ResourceManager.GetString("LabelMirroringStep1", resourceCulture);
            }
        }

        internal static string LabelMirroringStep2 {
            get {
                return ResourceManager.GetString("LabelMirroringStep2", resourceCulture);
            }
        }

        internal static string LabelMirroringStep3 {
            get {
                return ResourceManager.GetString("LabelMirroringStep3", resourceCulture);
            }
        }

        internal static string LabelInitialStep1Description {
            get {
                return ResourceManager.GetString("LabelInitialStep1Description", resourceCulture);
            }
        }

        internal static string LabelInitialStep2Description {
            get {
                return ResourceManager.GetString("LabelInitialStep2Description", resourceCulture);
            }
        }

        internal static string LabelInitialStep3Description {
            get {
                return ResourceManager.GetString("LabelInitialStep3Description", resourceCulture);
            }
        }

        internal static string LabelMirroringStep1Description {
            get {
                return ResourceManager.GetString("LabelMirroringStep1Description", resourceCulture);
            }
        }

        internal static string LabelMirroringStep2Description {
            get {
                return ResourceManager.GetString("LabelMirroringStep2Description", resourceCulture);
            }
        }

        internal static string LabelMirroringStep3Description {
            get {
                return ResourceManager.GetString("LabelMirroringStep3Description", resourceCulture);
            }
        }

        internal static string LabelRecordingFunction {
            get {
                return ResourceManager.GetString("LabelRecordingFunction", resourceCulture);
            }
        }

        internal static string LabelBatteryOptimizations {
            get {
                return ResourceManager.GetString("LabelBatteryOptimizations", resourceCulture);
            }
        }

        internal static string VoiceWhiteBoard {
            get {
                return ResourceManager.GetString("VoiceWhiteBoard", resourceCulture);
            }
        }

        internal static string VoiceParticipants {
            get {
                return ResourceManager.GetString("VoiceParticipants", resourceCulture);
            }
        }

        internal static string VoiceNotifications {
            get {
                return ResourceManager.GetString("VoiceNotifications", resourceCulture);
            }
        }

        internal static string VoiceDownloadFolder {
            get {
                return ResourceManager.GetString("VoiceDownloadFolder", resourceCulture);
            }
        }

        internal static string VoiceLogout {
            get {
                return ResourceManager.GetString("VoiceLogout", resourceCulture);
            }
        }

        internal static string VoiceMenu {
            get {
                return ResourceManager.GetString("VoiceMenu", resourceCulture);
            }
        }

        internal static string VoiceVideoConference {
            get {
                return ResourceManager.GetString("VoiceVideoConference", resourceCulture);
            }
        }

        internal static string VoiceSelectDownloadFile {
            get {
                return ResourceManager.GetString("VoiceSelectDownloadFile", resourceCulture);
            }
        }

        internal static string VoicePageChange {
            get {
                return ResourceManager.GetString("VoicePageChange", resourceCulture);
            }
        }

        internal static string VoiceDownloadCheck_On {
            get {
                return ResourceManager.GetString("VoiceDownloadCheck_On", resourceCulture);
            }
        }

        internal static string VoiceDownloadCheck_Off {
            get {
                return ResourceManager.GetString("VoiceDownloadCheck_Off", resourceCulture);
            }
        }

        internal static string VoiceDownloadAllCheck_On {
            get {
                return ResourceManager.GetString("VoiceDownloadAllCheck_On", resourceCulture);
            }
        }

        internal static string VoiceDownloadAllCheck_Off {
            get {
                return ResourceManager.GetString("VoiceDownloadAllCheck_Off", resourceCulture);
            }
        }

        internal static string LabelDestination {
            get {
                return ResourceManager.GetString("LabelDestination", resourceCulture);
            }
        }

        internal static string ButtonPrimary {
            get {
                return ResourceManager.GetString("ButtonPrimary", resourceCulture);
            }
        }

        internal static string ButtonSecondary {
            get {
                return ResourceManager.GetString("ButtonSecondary", resourceCulture);
            }
        }

        internal static string LabelDisplayArea {
            get {
                return ResourceManager.GetString("LabelDisplayArea", resourceCulture);
            }
        }

        internal static string ButtonPrimarySelected {
            get {
                return ResourceManager.GetString("ButtonPrimarySelected", resourceCulture);
            }
        }

        internal static string ButtonSecondarySelected {
            get {
                return ResourceManager.GetString("ButtonSecondarySelected", resourceCulture);
            }
        }

        internal static string LabelAutoLoginMessage {
            get {
                return ResourceManager.GetString("LabelAutoLoginMessage", resourceCulture);
            }
        }

        internal static string LabelIOSLoginBeforeMirroring {
            get {
                return ResourceManager.GetString("LabelIOSLoginBeforeMirroring", resourceCulture);
            }
        }

        internal static string LabelAccesibilityConformityReport {
            get {
                return ResourceManager.GetString("LabelAccesibilityConformityReport", resourceCulture);
            }
        }
    }
}
