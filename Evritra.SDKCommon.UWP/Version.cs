using System;

namespace Evritra.SDKCommon
{
    public sealed class Version
    {
        /// <summary>
        /// Construct a Version object with major, minor, build and revision.
        /// </summary>
        /// <param name="iMajor">major value.</param>
        /// <param name="iMinor">minor value.</param>
        /// <param name="iBuild">build value.</param>
        /// <param name="iRevision">revision value.</param>
        public Version(int iMajor, int iMinor, int iBuild, int iRevision)
        {
            m_iMajor = iMajor;
            m_iMinor = iMinor;
            m_iBuild = iBuild;
            m_iRevision = iRevision;
            m_sVersion = iMajor + "." + iMinor + "." + iBuild + "." + iRevision;
        }

        /// <summary>
        /// Construct a Version object with a formatted string.
        /// </summary>
        /// <param name="sVersion">The string representation of a version, such as "1.0.0.0".</param>
        public Version(string sVersion)
        {
            // VersionString keeps the input exactly as given; with more than four parts, or none
            // to parse, every number stays 0.
            m_sVersion = sVersion;
            if (!string.IsNullOrEmpty(sVersion))
            {
                string[] arrVersion = sVersion.Split('.');
                if (arrVersion != null)
                {
                    int iLength = arrVersion.Length;
                    if (iLength <= 4 && 1 <= iLength)
                    {
                        // Major goes through Convert.ToInt32, which throws on a non-numeric first
                        // part; the other parts use TryParse and fall back to 0, so "2.x.5" gives
                        // 2.0.5.0.
                        m_iMajor = Convert.ToInt32(arrVersion[0]);                     
                        if(arrVersion.Length > 1)
                        {
                            int.TryParse(arrVersion[1], out m_iMinor);
                        }
                        if(arrVersion.Length > 2)
                        {
                            int.TryParse(arrVersion[2], out m_iBuild);
                        }
                        if (arrVersion.Length > 3)
                        {
                            int.TryParse(arrVersion[3], out m_iRevision);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The major component of the version.
        /// </summary>
        public int Major
        {
            get { return m_iMajor; }
        }

        /// <summary>
        /// The minor component of the version.
        /// </summary>
        public int Minor
        {
            get { return m_iMinor; }
        }

        public int Build { get { return m_iBuild; } }

        /// <summary>
        /// The Revision component of the version.
        /// </summary>
        public int Revision
        {
            get { return m_iRevision; }
        }

        /// <summary>
        /// The string representation of the version, such as "1.0.0.0".
        /// </summary>
        public string VersionString { get { return m_sVersion; } }

        public static int Compare(Version oDes, Version oSrc)
        {
            int iRet = 0;
            if (oDes.Major > oSrc.Major)
            {
                iRet = 1;
            }
            else if (oDes.Major < oSrc.Major)
            {
                iRet = -1;
            }

            else if (oDes.Minor > oSrc.Minor)
            {
                iRet = 1;
            }
            else if (oDes.Minor < oSrc.Minor)
            {
                iRet = -1;
            }

            else if (oDes.Build > oSrc.Build)
            {
                iRet = 1;
            }
            else if (oDes.Build < oSrc.Build)
            {
                iRet = -1;
            }
            return iRet;
        }

        private int m_iMajor;
        private int m_iMinor;
        private int m_iBuild;
        private int m_iRevision;
        private string m_sVersion;
    }
}
