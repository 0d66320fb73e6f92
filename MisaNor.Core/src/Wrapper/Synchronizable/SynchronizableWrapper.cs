using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions.Models.Synchronizable;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.System;
using Prinonor.Common.Debugging;
using MvvmCross;
using System;
using System.Reflection;

namespace MisaNor.Core.Wrapper.Synchronizable
{
	/// <summary>
	/// Base object
	/// </summary>
	public class SynchronizableWrapper
	{
		/// <summary>
		/// Type of the Model
		/// </summary>
		public Type ModelType { get; private set; }

		/// <summary>
		/// Object BaseObject
		/// </summary>
		public ISynchronizable Synchronizable => BaseObject as ISynchronizable;

		/// <summary>
		/// The Base Object
		/// </summary>
		public object BaseObject { get; private set; }

		/// <summary>
		/// Id of the Base Object
		/// </summary>
		public string Id => Synchronizable.GetId();

		/// <summary>
		/// State of the Object as string
		/// </summary>
		public string State => Synchronizable.SyncStatus.StatusToString();

		/// <summary>
		/// Name of the Type
		/// </summary>
		public string TypeOfData => Synchronizable.GetName();

		/// <summary>
		/// Error Message on Error State
		/// </summary>
		public string ErrorMessage => Synchronizable.SyncError;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="modelType"></param>
		/// <param name="baseObject"></param>
		public SynchronizableWrapper(Type modelType, object baseObject)
		{
			this.ModelType = modelType;
			this.BaseObject = baseObject;
		}

		/// <summary>
		/// Endpoint of the Object
		/// </summary>
		/// <returns>returns endpoint, else string.Empty</returns>
		public string GetEndpoint()
		{
			try
			{
				// Reads the EndpointAttribute from the model type; when the type has none the
				// attribute is null and the formatted URL ends in an empty segment rather than
				// throwing.
				EndpointAttribute endpoint = this.ModelType.GetTypeInfo().GetCustomAttribute<EndpointAttribute>();
				ISystemService systemService = Mvx.IoCProvider.Resolve<ISystemService>();
				// The endpoint is placed after GlobalConstants.BaseUrl with a slash between them,
				// so for an attribute rendering as "orders" the result is BaseUrl + "/orders".
				return String.Format("{0}/{1}", GlobalConstants.BaseUrl, endpoint);
			}
			catch(Exception e)
			{
				// Any failure during resolution or formatting is logged with message and stack
				// trace, and callers then receive string.Empty instead of an exception.
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
				return string.Empty;
			}
		}
	}
}
