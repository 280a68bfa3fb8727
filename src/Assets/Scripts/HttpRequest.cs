/*
 * Sends a blocking HTTP request built from an HttpRequestData (method, headers, content type and
 * optional body) and returns the response body as text. SendHttpRequest configures the
 * HttpWebRequest and writes the payload, then GetHttpResponse waits for the reply. Both report
 * success through their return value and put either the body or an error description in the out
 * string.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;


public static class HttpRequest
{
	/// <summary>
	/// Defaults to GET with no headers, no content type and no body.
	/// </summary>
	public class HttpRequestData
	{
		public string method = "GET";
		public Dictionary<string, string> headers = new Dictionary<string, string>();
		public string contentType;
		public byte[] payload;
	};

	/// <summary>
	/// On success, data holds the whole body. A 401 gives "unauthorized". Other HTTP errors give
	/// the status name, a newline and the error body. A WebException without a response gives its
	/// message, and any other exception gives null.
	/// </summary>
	private static bool GetHttpResponse(HttpWebRequest request, out string data)
	{
		HttpWebResponse response = null;
		
		try
		{
			// Get the response
			response = request.GetResponse() as HttpWebResponse;
		}
		catch(WebException e)
		{
			using(HttpWebResponse errorResponse = e.Response as HttpWebResponse)
			{
				if(errorResponse != null)
				{
					if(errorResponse.StatusCode == HttpStatusCode.Unauthorized)
					{
						data = "unauthorized";
						return false;
					}
					
					// Log response
					string text = string.Empty;
					using(Stream str = errorResponse.GetResponseStream())
					{
						using(StreamReader reader = new StreamReader(str))
						{
							text = reader.ReadToEnd();
						}
					}
					
					data = errorResponse.StatusCode.ToString() + "\n" + text;
					return false;
				}
			}
			
			data = e.Message;
			return false;
		}
		catch
		{
			data = null;
			return false;
		}

		StreamReader responseReader = new StreamReader(response.GetResponseStream());
		data = responseReader.ReadToEnd();
		response.Close();

		return true;
	}

	// Send a simple http request
	public static bool SendHttpRequest(string url, HttpRequestData data, out string result)
	{
		// Dumb Mono
		if(url.Contains("https://"))
		{
			// This callback is set on the process-wide ServicePointManager, so it stays in force
			// for every later HTTPS request. It accepts a certificate only when there are no
			// policy errors.
			ServicePointManager.ServerCertificateValidationCallback = delegate(object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
	        {
	            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
	        };
		}

		// Create a new request
		HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
		
		// Set some information
		request.Method = data.method;

		if(data.headers != null) {
			foreach(KeyValuePair<string, string> pair in data.headers) {
				// Restricted headers such as Content-Type cannot go through Headers.Add and must
				// be set through the fields below.
				request.Headers.Add(pair.Key, pair.Value);
			}
		}

		if(!String.IsNullOrEmpty(data.contentType))
		{
			request.ContentType = data.contentType;

			// Hack for Mono
			if(data.contentType.Contains("octet-stream"))
			{
				// Timeout is in milliseconds, so 100000 is 100 seconds.
				request.Timeout = 100000;
			}
		}

		if(data.payload != null)
		{
			byte[] byteData = data.payload;
			// ContentLength has to be set before GetRequestStream opens the body for writing.
			request.ContentLength = byteData.LongLength;

			try
			{
				using(Stream requestStream = request.GetRequestStream())
				{
					// Write to the stream
					requestStream.Write(byteData, 0, byteData.Length);
				}
			}
			catch(Exception e)
			{
				// If the body cannot be opened or written, the method returns without reading any
				// response.
				result = "Couldn't get request stream: " + e.Message;
				return false;
			}
		}
		
		// Get the response
		return GetHttpResponse(request, out result);
	}
}
