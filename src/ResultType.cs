/// <summary>
/// What FieldScript does to a typed value: nothing, or turn it to upper case.
/// </summary>
public enum ResultType
{
	NONE,
	UPPERCASE
}
