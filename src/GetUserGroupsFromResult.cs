/*
 * Parses a web response whose JSON holds a "result" array of group entries into a list of
 * CloudUserGroupResult values, all inside the constructor. HTTP errors are logged through
 * RestHelpers. DidError, GroupCount and Result then read the stored request and list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;

public class GetUserGroupsFromResult	
{
	private static ILog log = Logger.GetLogger("GetUserGroupsFromResult");
	
	public struct CloudUserGroupResult
	{
		public string GroupName { get; set;}
		public string GroupID { get; set;}
		public bool Suspended { get; set;}
	}
	
	private WWW request;
	
	private List<CloudUserGroupResult> result = new List<CloudUserGroupResult>();
	
	public GetUserGroupsFromResult(WWW request)
	{
		this.request = request;

		bool error = false;

		try
		{
			error = DidError();
			if(!error)
			{
				// A null request passes DidError and then throws here. So does a missing field or
				// a field of the wrong type. Either way the exception is only logged as a warning,
				// and groups added before the throw stay in the list.
				Hashtable parsedResult = (Hashtable)fastJSON.JSON.Parse(request.text);
				ArrayList groups = (ArrayList)parsedResult["result"];

				foreach(Hashtable group in groups)
				{
					CloudUserGroupResult groupResult = new CloudUserGroupResult();
					groupResult.GroupName = (string)group["group"];
					groupResult.GroupID = (string)group["groupID"];
					groupResult.Suspended = (bool)group["suspended"];
					result.Add(groupResult);
				}
			}
		}
		catch (Exception e) {
			log.Warn(e);
		}

		if(error)
		{
			RestHelpers.LogWWWError(request);
		}
	}
	
	public bool DidError()
	{
		return RestHelpers.WWWHasError(request);
	}
	
	public int GroupCount()
	{
		return result.Count;
	}
	public List<CloudUserGroupResult> Result()
	{
		return result;
	}
}
