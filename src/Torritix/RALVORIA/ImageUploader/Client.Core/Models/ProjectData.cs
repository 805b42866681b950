/*
 * Holds the wizard's shared upload state in ProjectData, with scan figures in ScanDetails and job
 * state and events in ProjectStatus. The constructor calls Reset, which gives every member except
 * Location its starting value, so after construction or Reset the lists and nested objects are
 * non-null. Reset replaces them with new instances rather than clearing them, and leaves Location
 * as it was.
 */
using System;
using System.Collections.Generic;
using Torritix.RALVORIA.ImageUploader.Library.Utility;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    /// <summary>
    /// Everything the wizard learns about the upload. One instance is shared by every page.
    /// </summary>
    public class ProjectData
    {
        public ProjectData()
        {
            // A new instance and a reset one begin alike; Location starts null because Reset never
            // touches it.
            Reset();
        }

        /// <summary>
        /// Clears the project for a new run of the wizard. The location comes from the start-up
        /// check, which does not run again, so it is kept.
        /// </summary>
        public void Reset()
        {
            ProjectGuid = Guid.Empty;
            ProjectDetail = null;
            LoginSuccessful = null;
            MyAccountEmail = null;
            CCUpload = false;
            LOB = LOBType.None;
            // default(ImageType) is Monolithic, the first member (value 0), which HYBIRMONOLITHIC
            // also names.
            ImageType = default(ImageType);
            ImageContentType = ImageContentType.Unknown;
            IsMonolithic = false;
            MonolithicOverride = false;
            // New list objects rather than Clear, so a list a caller still holds from the previous
            // run keeps its old items and is no longer the project's.
            MonolithicFileList = new List<string>();
            ImageFileLocation = string.Empty;
            ProjectSourceFile = new List<ProjectSourceFile>();
            ProjectInfoFile = new List<ProjectInfoFile>();
            DiskInformation = new DiskInformation();
            DiskToScan = new List<string>();
            SataMode = null;
            OperatingSystemDiscovered = null;
            OperatingSystemDiscoveredIndex = 0;
            UserSelectedDiskType = null;
            AllowDeDupUpload = false;
            AllowMonolithicUpload = false;
            ScanDetails = new ScanDetails();
            Status = new ProjectStatus();
        }

        public Guid ProjectGuid { get; set; }
        public ProjectDetail ProjectDetail { get; set; }
        public Location Location { get; set; }
        /// <summary>
        /// Three states: null after Reset, then true or false once set.
        /// </summary>
        public bool? LoginSuccessful { get; set; }
        public string MyAccountEmail { get; set; }
        public bool CCUpload { get; set; }
        public LOBType LOB { get; set; }
        public ImageType ImageType { get; set; }
        public ImageContentType ImageContentType { get; set; }
        public bool IsMonolithic { get; set; }
        public bool MonolithicOverride { get; set; }
        /// <summary>
        /// Only the getter is public: callers fill the list Reset created rather than replacing it;
        /// the same holds for ProjectSourceFile, DiskToScan, ScanDetails and Status.
        /// </summary>
        public List<string> MonolithicFileList { get; private set; }
        public string ImageFileLocation { get; set; }
        public List<ProjectSourceFile> ProjectSourceFile { get; private set; }
        /// <summary>
        /// Unlike ProjectSourceFile, this list and DiskInformation have public setters, so they can
        /// be replaced or set to null after Reset.
        /// </summary>
        public List<ProjectInfoFile> ProjectInfoFile { get; set; }
        public DiskInformation DiskInformation { get; set; }
        public List<string> DiskToScan { get; private set; }
        public string SataMode { get; set; }
        public string OperatingSystemDiscovered { get; set; }
        public int OperatingSystemDiscoveredIndex { get; set; }
        public string UserSelectedDiskType { get; set; }
        public bool AllowDeDupUpload { get; set; }
        public bool AllowMonolithicUpload { get; set; }
        public ScanDetails ScanDetails { get; private set; }
        public ProjectStatus Status { get; private set; }
    }

    public class ScanDetails
    {
        public string OS { get; set; }
        public long TotalFileCount { get; set; }
        public long TotalFileSize { get; set; }
        public long DeltaFileCount { get; set; }
        public long DeltaFileSize { get; set; }
        public int DiskNumber { get; set; }
        public TimeSpan ScanTime { get; set; }
        public TimeSpan UploadTime { get; set; }
    }

    public class ProjectStatus
    {
        public ProjectStatus()
        {
            // A new ProjectStatus, as Reset makes, thus starts with an empty, non-null event list.
            Events = new List<Services.Core.Model.EventDetails>();
        }

        /// <summary>
        /// JobStatus and JobType start at their first members, Unknown and Monolithic, since Reset
        /// makes a new ProjectStatus without setting them.
        /// </summary>
        public JobStatus JobStatus { get; set; }
        public JobType JobType { get; set; }
        public List<Services.Core.Model.EventDetails> Events { get; private set; }
    }
}
