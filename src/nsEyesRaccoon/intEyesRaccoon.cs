/*
 * Defines the WCF service contract that cAlphaRaccoon hosts for cEyesRaccoon: three string-in,
 * string-out operations marked OperationContract, plus Dispose inherited from a local IDisposable.
 * Inside nsEyesRaccoon that local interface hides System.IDisposable, and Dispose, lacking
 * OperationContract, is not offered to clients.
 */
using System;
using System.ServiceModel;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using nsAlphaRaccoon;
using nsEyesRaccoon;

namespace nsEyesRaccoon
{
    public interface IDisposable
    {
        void Dispose();
    }

    [ServiceContract(Namespace = "http://Microsoft.ServiceModel.Samples")]
    public interface intEyesRaccoon : IDisposable
    {
        [OperationContract]
        string mEyesRaccoonExit(string sBrokerIPAddress, string sBrokerIPPort);

        [OperationContract]
        string mEyesEpisode(string sEyesEpisodeParameter1, string sEyesEpisodeParameter2, string sEyesEpisodeParameter3, string sEyesEpisodeParameter4);

        [OperationContract]
        string mEyesTest(string sEyesTestParameter1, string sEyesTestParameter2, string sEyesTestParameter3, string sEyesTestParameter4);

        // I.E. here we are forming the contract definition that MY services
        // will use to communicate with clients
    }
}
