/*
 * Defines a layered set of web request contracts. IRequest holds what every request shares,
 * IGetRequest adds buffering and progress, and IRangeRequest adds byte ranges. The string, binary,
 * stream, head and post interfaces each add their own kind of result, and every interface also
 * extends IDisposable.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace Ixvalin.Networking
{
	public interface IStringRequest : IDisposable, IRequest, IGetRequest
	{
		Encoding Encoding
		{
			get; set;
		}

		string Response
		{
			get;
		}
	}

	public interface IBinaryRequest : IDisposable, IRequest, IGetRequest, IRangeRequest
	{
		byte[] Response
		{
			get;
		}
	}

	public interface IStreamRequest : IDisposable, IRequest, IGetRequest, IRangeRequest
	{
		Stream OutPut
		{
			get;
		}
	}

	public interface IGetRequest : IDisposable, IRequest
	{	
		int BufferSize
		{
			get;
			set;
		}

		long ReceivedLength
		{
			get;
		}

		float Progress
		{
			get;
		}
	}

	public interface IHeadRequest : IDisposable, IRequest
	{
		WebHeaderCollection ResponseHeaders
		{
			get;
		}
	}

	public interface IRangeRequest : IDisposable, IRequest, IGetRequest
	{
		void AddRange(int from, int to);
	}

	public interface IRequest : IDisposable
	{	
		Uri Uri
		{
			get;
		}

		long ContentLength
		{
			get;
		}

		string ContentType
		{
			get;
		}

		ICredentials Credentials
		{
			get; set;
		}

		WebHeaderCollection Headers
		{
			get;
		}

		int TimeOut
		{
			get;
			set;
		}

		bool IsBusy
		{
			get;
		}

		/// <summary>
		/// Typed as WebException, so a failure reported here carries the System.Net status and any
		/// response.
		/// </summary>
		WebException Error
		{
			get;
		}
	}

	public interface IPostRequest : IDisposable, IRequest
	{
		string Response
		{
			get;
		}
	}
}
