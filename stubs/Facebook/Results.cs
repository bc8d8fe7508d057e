// Stand-in for the Facebook SDK for Unity's result types (Facebook.Unity.IResult, IGraphResult, ILoginResult, IAppRequestResult, IAppInviteResult, HttpMethod, delegates).
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
		IList<object> ResultList { get; }
		Texture2D Texture { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public interface IAppInviteResult : IResult
	{
	}

	/// <summary>The one result class behind every result interface of the stand-in.</summary>
	internal class StandInResult : IGraphResult, ILoginResult, IAppRequestResult, IAppInviteResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public IList<object> ResultList { get; set; }
		public Texture2D Texture { get; set; }
		public AccessToken AccessToken { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }

		public static StandInResult Success(IDictionary<string, object> result)
		{
			StandInResult answer = new StandInResult();
			answer.ResultDictionary = result ?? new Dictionary<string, object>();
			answer.RawResult = MiniJSON.Json.Serialize(answer.ResultDictionary);
			return answer;
		}

		public static StandInResult Failure(string error)
		{
			StandInResult answer = new StandInResult();
			answer.Error = error;
			answer.ResultDictionary = new Dictionary<string, object>();
			answer.RawResult = string.Empty;
			return answer;
		}

		public static StandInResult Cancel()
		{
			StandInResult answer = Success(new Dictionary<string, object> { { "cancelled", true } });
			answer.Cancelled = true;
			return answer;
		}
	}
}
