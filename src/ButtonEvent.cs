/// <summary>
/// A pen (by device name) pressed, released or clicked one of its buttons.
/// </summary>
public delegate void ButtonEvent(string device, int button);
