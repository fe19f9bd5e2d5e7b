namespace AnimationOrTween
{
	/// <summary>
	/// When to start disabling the game object.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Sign matches Direction: 1 is forward and -1 is reverse.
		/// </summary>
		DoNotDisable = 0,
		DisableAfterForward = 1,
		DisableAfterReverse = -1,
	}
	
	/// <summary>
	/// When to enable the game object.
	/// </summary>
	
	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// Animation direction.
	/// </summary>
	
	public enum Direction
	{
		Reverse = -1,
		/// <summary>
		/// Toggle, at zero, plays opposite to the current direction.
		/// </summary>
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Trigger conditions.
	/// </summary>

	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
	}
}
