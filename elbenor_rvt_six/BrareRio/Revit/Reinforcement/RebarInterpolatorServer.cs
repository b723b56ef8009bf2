using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Reinforcement
{
	/// <summary>
	/// Placeholder server for the built-in rebar update service; every callback reports success
	/// without reading or changing its data.
	/// </summary>
	public class RebarInterpolatorServer : IRebarUpdateServer
	{
		public static readonly Guid Guid = new Guid( "E220F8A8-479E-4E56-BFFD-77B2D8A7D5E2" );

		static RebarInterpolatorServer m_server;
		public const int c_nHandles = 5;
		public static RebarInterpolatorServer Server
		{
			get
			{
				// Lazy creation is not locked, so two threads reaching this at once could each
				// build an instance.
				if( m_server == null )
				{
					m_server = new RebarInterpolatorServer();
				}

				return m_server;
			}

			private set
			{
				// The setter ignores its argument and stores the current instance, so assigning
				// this property never replaces the server.
				m_server = Server;
			} 
		}

		public RebarInterpolatorServer()
		{
		}

		/// <summary>
		/// Registers the rebar interpolator server with the rebar update service
		/// </summary>
		public static void RegisterService()
		{
            // Registration goes through the shared instance so the registered server and the one
            // returned by Server are the same object.
            var s1 = ExternalServiceRegistry.GetService( Server.GetServiceId());
			// When the service is not found, registration is skipped without any error.
			if( s1 == null) return;

			s1.AddServer(Server);
		}

		public string GetDescription()
		{
			return "Dynamic FreeForm Rebar Server";
		}

		public string GetName()
		{
			return "BrareRio_RCD_RebarInterpolatorServer";
		}

		public Guid GetServerId()
		{
			// The server id must stay fixed, because the service identifies this server by it
			// across sessions.
			return RebarInterpolatorServer.Guid;
		}

        public ExternalServiceId GetServiceId()
		{
            return ExternalServices.BuiltInExternalServices.RebarUpdateService;
		}

		public string GetVendorId()
		{
			return "ZallaLin";
		}


		/// <summary>
		/// Generate curves for dynamic rebars in specified region
		/// </summary>
		/// <param name="curvesData">The class containning information of curves generation</param>
		/// <returns>Execution state of GenerateCurves</returns>
		public bool GenerateCurves(RebarCurvesData curvesData)
		{
			// Returns success without adding curves, so the service gets no curve data from this
			// server.
			return true;
		}

		/// <summary>
		/// Get handle name of dynamic rebars
		/// </summary>
		/// <param name="handleNameData">The class containning the information of rebar structural shape</param>
		/// <returns>Execution state of GetCustomHandleName</returns>
		public bool GetCustomHandleName(RebarHandleNameData handleNameData)
		{
			return true;
		}

		/// <summary>
		/// Get handle information of dynamic rebars
		/// </summary>
		/// <param name="handlesInfoData">The class containning the information of rebar structural shape</param>
		/// <returns>Execution state of GetCustomHandle</returns>
		public bool GetCustomHandles(RebarHandlesData handlesInfoData)
		{
			return true;
		}

		/// <summary>
		/// Get handle position of dynamic rebars
		/// </summary>
		/// <param name="handlePositionData">The class containning the information of rebar structural shape</param>
		/// <returns>Execution state of GetHandlesPosition</returns>
		public bool GetHandlesPosition(RebarHandlePositionData handlePositionData)
		{
			return true;
		}

		/// <summary>
		/// Trim extend curves of dynamic rebars
		/// </summary>
		/// <param name="trimExtendData">The class containning the information of rebar structural shape</param>
		/// <returns>Execution state of TrimExtendCurves</returns>
		public bool TrimExtendCurves(RebarTrimExtendData trimExtendData)
		{
			return true;
		}

	}
}
