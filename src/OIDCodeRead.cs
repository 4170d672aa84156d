/// <summary>
/// A pen (by device name) read a printed code.
/// </summary>
public delegate void OIDCodeRead(string device, int code);
