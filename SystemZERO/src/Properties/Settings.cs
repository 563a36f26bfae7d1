namespace SystemZERO.Properties {
    
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// The form fills the lists in place. Mono serialises a setting again only when it is
        /// assigned, so the lists are assigned to themselves before they are written.
        /// </summary>
        protected override void OnSettingsSaving(object sender, global::System.ComponentModel.CancelEventArgs e) {
            this.Ignored = this.Ignored;
            this.Banned = this.Banned;
            this.Optimise = this.Optimise;
            base.OnSettingsSaving(sender, e);
        }
    }
}
