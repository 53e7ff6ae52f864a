namespace EvvoDor
{
    /// <summary>
    /// BLDC SCPI Command Generation Support Class
    /// </summary>
    public class BldcScpiCmds : ScpiCmds
    {
        /// <summary>
        /// Every command string sent from this class ends with this carriage return and line feed
        /// pair; the receiving side relies on it to see where one command stops and the next
        /// starts.
        /// </summary>
        private const string RET_TERMINATE_STRING = "\r\n";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="zalnorelCtrl">ZALNOREL_Controlクラスのインスタンス</param>
        public BldcScpiCmds(ZALNORELControl zalnorelCtrl) : base(zalnorelCtrl)
        {
        }

        /// <summary>
        /// BLDC制御 リファレンスモード開始
        /// </summary>
        public void setModeReference()
        {
            string sbuf = "BLDC:MODe:REFerence";
            sbuf += RET_TERMINATE_STRING;
            zalnorelCtrl.sendBridgeData(sbuf);
        }

        /// <summary>
        /// BLDC制御 フリーランモード開始
        /// </summary>
        public void setModeFreeRun()
        {
            string sbuf = "BLDC:MODe:FREErun";
            sbuf += RET_TERMINATE_STRING;
            zalnorelCtrl.sendBridgeData(sbuf);
        }

        /// <summary>
        /// BLDC制御 ストップ
        /// </summary>
        public void setModeStop()
        {
            string sbuf = "BLDC:MODe:STOP";
            sbuf += RET_TERMINATE_STRING;
            zalnorelCtrl.sendBridgeData(sbuf);
        }

        /// <summary>
        /// BLDC全極連動角設定(0deg)
        /// </summary>
        public void setPhaseZero()
        {
            // Zero is the lowest uint value, so this sends the start of the period.
            setPhase(0);
        }

        /// <summary>
        /// BLDC全極連動角設定
        /// <para>UINT_MIN~UINT_MAXの範囲で指定する。UINT_MAXは1周期</para>
        /// </summary>
        /// <param name="phase">phase</param>
        public void setPhase(uint phase)
        {
            // The value is written as an unsigned decimal with no scaling. Per the summary,
            // uint.MaxValue counts as one full period, so a quarter turn is about 1073741824.
            string sbuf = "BLDC:CONFigure:PHAse " + phase;
            sbuf += RET_TERMINATE_STRING;
            zalnorelCtrl.sendBridgeData(sbuf);
        }
    }
}
