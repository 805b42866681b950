/*
 * Completes the partial settings class with a public parameterless constructor and empty handler
 * stubs for the setting-changing and settings-saving events.
 */
namespace taltaVel.FileTransfer.Properties {
    
    internal sealed partial class Settings1 {
        
        public Settings1() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
