namespace ObsaNor {
	/// <summary>
	/// GPro-S Bedienkonzept Canvas zur Anzeige von SVG Grafiken 
	/// </summary>
	public partial class VisuCfgControl {
		public VisuCfgControl() {
			// Builds the XAML content; VisuCfgCanvas stays null until this runs.
			InitializeComponent();
		}
	}
}
