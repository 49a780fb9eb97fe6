namespace UI.AppMenu.ArMenu {
	/// <summary>
	/// Steps of the AR tool ring, from closed to an open card; each indexes a menu element.
	/// </summary>
	public enum ARMenuState {
		Invalid = -1,
		Closed,
		Tier1,
		Tier2,
		Card,
		ElementCount
	}
}
