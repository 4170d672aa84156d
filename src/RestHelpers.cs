/*
 * Builds Unity WWW requests against the Parse REST API and reads values back out of their
 * responses. Each request starts from a fresh header dictionary holding the application ID and
 * REST API key, so headers added for one call never reach another. The parsing helpers share one
 * pattern: an HTTP error is logged through LogWWWError and a parse failure is logged as a warning.
 * In both cases the out value is set to a default and false is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Parse;
using ZENVORIA.Logging;

public class RestHelpers {
	
	private static ILog log = Logger.GetLogger ("RestHelpers");
	
	static string GetApplicationID()
	{
		return "YOUR_PARSE_APPLICATION_ID";
	}
	
	static string GetRestAPIKey()
	{
		return "YOUR_PARSE_REST_API_KEY";
	}
	
	static Dictionary<string,string> GetBaseParseHeader()
	{
		Dictionary<string,string> header = new Dictionary<string, string>();
		header.Add("X-Parse-Application-Id", GetApplicationID());
		header.Add("X-Parse-REST-API-Key", GetRestAPIKey());
		
		return header;
	}

	// https://parse.com/docs/cloudcode/guide#javascript-sdk-calling-cloud-functions
	public static WWW WWWCallCloudFunction(string functionName, string sessionToken = null, Hashtable parameters = null)
	{
		// Posts to the functions endpoint. The body is the JSON-encoded parameters, or "{}" when
		// there are none. The session token header is added only when a token is given.
		string urlString = ParseClient.ServerURL + "functions/" + functionName;
		Dictionary<string, string> header = GetBaseParseHeader();
		
		if(!string.IsNullOrEmpty(sessionToken))
		{
			header.Add ("X-Parse-Session-Token", sessionToken);
		}
		
		header.Add("Content-Type", "application/json");
		string parametersString = "{}";

		if(parameters != null)
		{
			parametersString = NGUIJson.jsonEncode(parameters);
		}

		byte[] body = Encoding.UTF8.GetBytes(parametersString);
		
		return new WWW(urlString, body, header);
	}
	
	public static WWW WWWUserLogin(string username, string password)
	{
		// Credentials go URL-escaped in the query string with no body, so WWW sends a GET.
		string urlString = ParseClient.ServerURL + "login?username="+WWW.EscapeURL(username)+"&password="+WWW.EscapeURL(password);
		Dictionary<string, string> header = GetBaseParseHeader();
		
		return new WWW(urlString, null, header);
	}
	
	public static WWW WWWUserSignUp(Hashtable parameters)
	{
		string urlString = ParseClient.ServerURL + "users/";
		Dictionary<string, string> header = GetBaseParseHeader();
		
		header.Add("Content-Type", "application/json");
		string parametersString = NGUIJson.jsonEncode(parameters);
		byte[] body = Encoding.UTF8.GetBytes(parametersString);
		
		return new WWW(urlString, body, header);
	}
	
	public static bool WWWHasError(WWW www)
	{
		// A null request counts as no error, so the parsing helpers then throw on its text and end
		// up on their failure path.
		if(www == null)
			return false;

		return !string.IsNullOrEmpty(www.error);
	}

	public static bool GetBoolFromFunctionResponse (WWW functionWWW, string key, out bool value)
	{
		bool error = false;

		try 
		{
			error = WWWHasError(functionWWW);
			if(!error)
			{
				Hashtable response = (Hashtable)fastJSON.JSON.Parse(functionWWW.text);
				value =(bool)((Hashtable)response["result"])[key];

				return true;
			}
		} 
		catch (Exception e) 
		{
			log.Warn(e);
		}

		if(error)
		{
			LogWWWError(functionWWW);
		}
		
		value = false;
		return false;
	}
	
	public static bool GetSessionTokenFromLogIn(WWW loginWWW, out string sessionToken)
	{
		bool error = false;
		
		try {
			error = WWWHasError(loginWWW);
			if(!error)
			{
				Hashtable response = (Hashtable)fastJSON.JSON.Parse(loginWWW.text);
				// A missing "sessionToken" key still returns true, with a null token, because the
				// Hashtable lookup returns null and the cast does not throw.
				sessionToken = (string)response["sessionToken"];
				
				return true;
			}
		} catch (Exception e) {
			log.Warn (e);
		}
		
		if(error)
		{
			LogWWWError(loginWWW);
		}
		
		sessionToken = string.Empty;
		return false;
	}
	
	public static bool GetUserIDFromLogIn(WWW loginWWW, out string objectId)
	{
		bool error = false;
		

		try {
			error = WWWHasError(loginWWW);
			if(!error)
			{
				Hashtable response = (Hashtable)fastJSON.JSON.Parse(loginWWW.text);
				objectId = (string)response["objectId"];
				
				return true;
			}
		} catch (Exception e) {
			log.Warn (e);
		}
		
		if(error)
		{
			LogWWWError(loginWWW);
		}
		
		objectId = string.Empty;
		return false;
	}
	
	public static void LogWWWError(WWW www)
	{
		string error = www.error;
		// Everything from "&password" to the end is cut before logging, so
		// "...?username=a&password=b" is logged as "...?username=a". The request's error must be
		// non-null.
		if(error.Contains("&password"))
		{
			int fullSize = error.Length;
			int passwordIndex = error.IndexOf("&password");
			error = error.Remove(passwordIndex, fullSize - passwordIndex);
		}

		log.Info("ERROR IN WEB REQUEST: "+error);
	}
}
