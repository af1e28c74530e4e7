/// <summary>
/// Scanning_ScanningMethods_ScanningExclusions class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class Scanning_ScanningMethods_ScanningExclusions {
}
