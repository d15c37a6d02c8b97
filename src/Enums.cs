/// <summary>
/// The members have no explicit values, so their numbers come from their order: BOTTOM_LEFT is 0,
/// BOTTOM_CENTER is 1 and BOTTOM_RIGHT is 2. Reordering them changes any stored or serialized
/// number.
/// </summary>
public enum eCustomPopupAlignment
{
    BOTTOM_LEFT,
    BOTTOM_CENTER,
    BOTTOM_RIGHT
}

/// <summary>
/// The members' numbers follow their order, from NONE = 0 to UNSPECIFIED_LOCATION = 4. A field left
/// at its default value reads as NONE.
/// </summary>
public enum eCameraAvailability
{
	/// <summary>
	/// Represents a state that has not been determined yet.
	/// </summary>
	NONE,

	/// <summary>
	/// Represents the front-facing camera.
	/// </summary>
	FRONT,

	/// <summary>
	/// Represents the back-facing camera.
	/// </summary>
	BACK,

	/// <summary>
	/// Represents both front and back cameras.
	/// </summary>
	BOTH,

	/// <summary>
	/// Added last, so it gets the value 4 and the earlier members keep their numbers.
	/// </summary>
	UNSPECIFIED_LOCATION,
}
