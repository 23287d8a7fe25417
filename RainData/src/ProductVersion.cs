/*
 * Plain data holder for one product release, with settable properties for version text, change
 * log, dates, download addresses and file checksum, and no validation.
 */
using System;
namespace Rain
{
    public class ProductVersion
    {

        public string Version
        {
            get;
            set;
        }

        public string ChangeLog
        {
            get;
            set;
        }

        /// <summary>
        /// Holds DateTime.MinValue until assigned, since DateTime is a value type.
        /// </summary>
        public DateTime LaunchDate
        {
            get;
            set;
        }

        public string DownloadURL
        {
            get;
            set;
        }

        public string File_md5
        {
            get;
            set;
        }

        public string AutoUpdateURL
        {
            get;
            set;
        }
    }
}
