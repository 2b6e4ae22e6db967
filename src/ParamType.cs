/// <summary>
/// How RequestManager sends a request's parameters: none (a plain GET), as a posted form, or as a
/// query string.
/// </summary>
public enum ParamType
{
	NONE,
	FORM,
	QUERYSTRING
}
