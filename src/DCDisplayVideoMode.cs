namespace DirectConnect
{
	/// <summary>
	/// Defines display video mode where video type could be CEA/VESA/HH and etc, 
	/// and resolution contains supported video formats together, need to be ORed.
	/// </summary>
    public class DCDisplayVideoMode
    {
        /// <summary>
        /// Resolution holds bit flags. Several supported formats are combined with OR into one
        /// value.
        /// </summary>
        public DCDisplayVideoMode(int videoType, uint resolution)
        {
            this.VideoType = videoType;
            this.Resolution = resolution;
        }

		/// <summary>Gets or sets CEA(1)/VESA(2)/HH(3).</summary>
        public int VideoType { get; set; }

		/// <summary>
		/// Gets or sets resolution value. Multiple formats need to be ORed together.
		/// </summary>
        public uint Resolution { get; set; }
    }
}
