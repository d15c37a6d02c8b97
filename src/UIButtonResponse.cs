/// <summary>
/// Parameterless, void-returning callback type; any matching method or lambda fits it.
/// </summary>
public delegate void UIButtonResponse();
