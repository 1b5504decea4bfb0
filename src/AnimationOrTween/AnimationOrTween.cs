namespace AnimationOrTween
{
	/// <summary>
	/// List of possible triggers usable by the scripts.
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
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}

	/// <summary>
	/// List of possible directions, with the "forward" direction meaning "play" and the "reverse" direction meaning "play in reverse".
	/// </summary>

	public enum Direction : int
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What happens on "enable" when an animation is playing in a reverse direction.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Will do nothing to the animation as it stops its reverse motion, resulting in animation "snapping back" to where it was during the play when it gets enabled.
		/// </summary>

		DoNothing,

		/// <summary>
		/// Animation will be made to jump to the end, and the enable everything and play normally.
		/// </summary>

		EnableThenPlay,

		/// <summary>
		/// All animations with 'Ignore Disable State' on them will ignore the change of a disabled state change and start playing again in whatever direction they are currently set to.
		/// </summary>

		IgnoreDisabledState,
	}

	/// <summary>
	/// What happens when the animation finishes its play in reverse.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Animation is disabled after it completes the playback (reverse direction),
		/// </summary>

		DisableAfterReverse = -1,

		/// <summary>
		/// Animation will never be disabled. Recommended for objects that are on/off switches.
		/// </summary>

		DoNotDisable = 0,

		/// <summary>
		/// Animation is disabled after it completes the play (forward direction).
		/// </summary>

		DisableAfterForward = 1,
	}
}
