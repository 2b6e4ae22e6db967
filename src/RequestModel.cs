/*
 * RequestModel bundles a URL, parameters, success and fail callbacks, and an encoding type.
 * StartRequest must run as a coroutine. It builds a WWW from the model, posting form fields,
 * appending a query string, or making a plain request for any other type. It then yields until the
 * request finishes and calls Success or Fail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Each request shows the loading state, and the finally block always clears it and releases the
/// request. Exceptions thrown by the callbacks are logged and swallowed.
/// </summary>
public static class RequestManager
{
    
    public static IEnumerator StartRequest(RequestModel data)
    {
        GamesparksManager.StartLoading();
        WWW request = null;
        switch (data.ParamType)
        {
            case ParamType.FORM:
                WWWForm form = new WWWForm();
                // For FORM, Params must be non-null, and each key becomes one form field.
                foreach (string key in data.Params.Keys)
                {
                    form.AddField(key, data.Params[key]);
                }
                request = new WWW(data.Url, form);
                break;

            case ParamType.QUERYSTRING:
                // The query string is appended with no separator of its own, so any separator has
                // to come from Url or from Utility.GetQueryString.
                request = new WWW(string.Format("{0}{1}",data.Url, Utility.GetQueryString(data.Params)));
                break;

            default:
                request = new WWW(data.Url);
                break;
        }
        yield return request;

        try
        {
            // An empty error counts as success; any error text routes to Fail.
            if (string.IsNullOrEmpty(request.error) && request.isDone )
                data.Success();
            else
                data.Fail();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
        finally
        { 
            GamesparksManager.StopLoading();
            request.Dispose();
        }
    }
}


public class RequestModel
{
    public string Url;
    public Dictionary<string,string> Params;
    public Action Success;
    public Action Fail;
    public ParamType ParamType;

    public RequestModel(string url, Dictionary<string, string> param, Action success, Action fail, ParamType type)
    {
        this.Url = url;
        this.Params = param;
        this.Success = success;
        this.Fail = fail;
        this.ParamType = type;
    }
}
