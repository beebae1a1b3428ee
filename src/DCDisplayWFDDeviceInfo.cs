using System;

namespace DirectConnect
{
    //
    // Configure TCP 7236 manual identifier properties
    // Type: 0x01 – Source
    //       0x02 – Source/Sink
    //	     0x03 - Sink
    //	     default - [0x02]

    //       Coupled sink by WFD sink?
    //       Coupled sink by WFD source?
    //       Session available?
    //       WSD Support?
    //       P2P prefered over WSD?
    //       HDCP Support? 

    //       Sync Support?
    //
    //       TCP Port Number?
    //       Max Average Throughput?
    //
    public class DCDisplayWFDDeviceInfo
    {
        /// <summary>
        /// Type uses the codes listed above: 1 is Source, 2 is Source/Sink and 3 is Sink. None of
        /// these fields have defaults beyond the type defaults.
        /// </summary>
        public int Type;
        public bool CoupledSinkByWFDSink;
        public bool CoupledSinkByWFDSource;
        public bool SessionAvailable;
        public bool SupportWSD;
        public bool PreferP2P;
        public bool SupportHDCP;
        public bool SupportSync;
        public int TcpPortNumber;
        public int MaxAverageThroughput;
    }
}
