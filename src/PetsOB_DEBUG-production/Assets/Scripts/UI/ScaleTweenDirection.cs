/// <summary>
/// Which way a pulsing scale is going: toward its smallest or its largest size.
/// </summary>
public enum ScaleTweenDirection
{
	ToMin,
	ToMax
}
