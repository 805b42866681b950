// Stands in for the upload web services' logic and data store: sessions, server settings,
// the users' SI projects and CTM components, uploaded projects, their files and events, and the
// engine's uploaded content, all kept in memory. Sign-in is a plain stand-in: it accepts the one
// user and password the service is started with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;
using Torritix.RALVORIA.ImageUploader.Services.Core.Model;

namespace UploadServices
{
    /// <summary>
    /// An error the host answers with a SOAP fault of this code.
    /// </summary>
    public class ServiceFault : Exception
    {
        public ServiceFault(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }

    /// <summary>
    /// An SI project or CTM component of a user's account.
    /// </summary>
    public class AccountProject
    {
        public string Email { get; set; }
        public ProjectDetail Detail { get; set; }
        /// <summary>No image may be uploaded against it.</summary>
        public bool Blocked { get; set; }
        public bool ExportCompliant { get; set; }
        public bool AllowDeDupUpload { get; set; }
        public bool AllowMonolithicUpload { get; set; }
    }

    /// <summary>
    /// A project an upload created.
    /// </summary>
    public class UploadProject
    {
        public ProjectDetail Detail { get; set; }
        public JobStatus JobStatus { get; set; }
        public JobType JobType { get; set; }
        public ImageContentType ImageContentType { get; set; }
        public string OperatingSystem { get; set; }
        public ScanDetails ScanDetails { get; set; }
        public List<ProjectInfoFile> Files { get; } = new List<ProjectInfoFile>();
    }

    public class ServiceEvent
    {
        public Guid ProjectGuid { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Level { get; set; }
        public DateTime Time { get; set; }
    }

    public class UploadService : IAuthenticationService, ISettingsService, IGeoLocationService, IClientDownloadService, IProjectService
    {
        private static readonly string[] Regions = { "AMF", "EMEA", "APCC", "CCC" };

        private readonly string _userName;
        private readonly string _password;
        private readonly string _baseUrl;
        private readonly Dictionary<string, DateTime> _sessions = new Dictionary<string, DateTime>();

        public UploadService(string userName, string password, string baseUrl)
        {
            _userName = userName;
            _password = password;
            _baseUrl = baseUrl;
            Accounts.Add(new AccountProject
            {
                Email = userName, ExportCompliant = true, AllowDeDupUpload = true, AllowMonolithicUpload = true,
                Detail = NewDetail("SI1000001", "Sample SI project", ProjectSourceTypeID.SIProject, Guid.Empty)
            });
            Accounts.Add(new AccountProject
            {
                Email = userName, ExportCompliant = true, AllowMonolithicUpload = true,
                Detail = NewDetail("SI1000002", "Sample CTM component", ProjectSourceTypeID.Ctm, Guid.NewGuid())
            });
        }

        #region Data

        /// <summary>
        /// A session that has not been used for this long is expired.
        /// </summary>
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The server settings the client reads by key.
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>
        {
            { "DisplayImageFriendlyName", "true" },
            { "ValidateStandardImaging", "false" },
            { "MajorPartValue", "6" },
            { "MinorPartValue", "1" },
            { "ImageMaxBytes", "107374182400" },
            { "ApjImageMaxBytes", "53687091200" },
            { "ConConfigContainerMaxBytes", "53687091200" },
            { "ClientSessionKeepAliveInterval", "5" },
            { "DiskTypeList", "GPT;MBR" },
            { "OsListValues", "Windows 10;Windows 11" },
            { "ImageContentTypesDisplayed", "1=Directory;2=DCSD;3=Factory Pre-Built Image Solution;4=Container Configuration;5=Image Assist" },
            { "HybirExclusionList", "\\,pagefile.sys|\\,hiberfil.sys|\\,swapfile.sys" },
            { "EnableWimDeDuplicationDao", "false" },
            { "EnableWimDeDuplicationEmea", "false" },
            { "EnableWimDeDuplicationApcc", "false" },
            { "EnableWimDeDuplicationCcc", "false" }
        };

        /// <summary>
        /// Where every client is taken to be (requests come from this machine).
        /// </summary>
        public Location Location { get; set; } = new Location { CountryCode = "US", RegionCode = "AMF" };

        /// <summary>
        /// Places every client, and the projects of the accounts, in this country and region.
        /// </summary>
        public void SetLocation(string countryCode, string regionCode)
        {
            Location = new Location { CountryCode = countryCode, RegionCode = regionCode };
            foreach (var account in Accounts)
            {
                account.Detail.GptCountryCode = countryCode;
                account.Detail.GptRegionId = regionCode;
            }
        }

        public List<string> BlockedCountries { get; } = new List<string> { "CU", "IR", "KP", "SY" };

        public string CurrentClientVersion { get; set; } = "1.0.0.0";

        public string MinDiaVersion { get; set; } = "1.0";

        public string RecommendedDiaVersion { get; set; } = "2.0";

        public List<AccountProject> Accounts { get; } = new List<AccountProject>();

        public Dictionary<Guid, UploadProject> Projects { get; } = new Dictionary<Guid, UploadProject>();

        public List<ServiceEvent> Events { get; } = new List<ServiceEvent>();

        public Dictionary<Guid, Dictionary<string, byte[]>> Uploads { get; } = new Dictionary<Guid, Dictionary<string, byte[]>>();

        /// <summary>
        /// Lines the clients' logs sent.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        public ProjectDetail NewDetail(string siNumber, string projectName, ProjectSourceTypeID source, Guid componentId)
        {
            return new ProjectDetail
            {
                SINumber = siNumber, ProjectName = projectName, ProjectSourceTypeID = source, componentID = componentId,
                GptRegionId = Location.RegionCode, GptCountryCode = Location.CountryCode, SortOrder = Accounts.Count
            };
        }

        public void AddUpload(Guid projectGuid, string name, byte[] content)
        {
            if (!Uploads.ContainsKey(projectGuid))
                Uploads[projectGuid] = new Dictionary<string, byte[]>();
            Uploads[projectGuid][name] = content;
        }

        public IEnumerable<string> UploadNames(Guid projectGuid)
        {
            return Uploads.ContainsKey(projectGuid) ? Uploads[projectGuid].Keys : Enumerable.Empty<string>();
        }

        #endregion

        #region Authentication

        public string AuthenticateUser(string userName, string password, string countryCode)
        {
            if (!string.Equals(userName, _userName, StringComparison.OrdinalIgnoreCase) || password != _password)
                return null;
            string sessionId = Guid.NewGuid().ToString();
            _sessions[sessionId] = DateTime.UtcNow;
            return sessionId;
        }

        public void SendHeartbeat(string sessionId)
        {
            CheckSession(sessionId);
        }

        public void CloseSession(string sessionId)
        {
            if (sessionId != null)
                _sessions.Remove(sessionId);
        }

        /// <summary>
        /// A session never issued is refused as an invalid client; an expired one stays expired.
        /// A valid call keeps the session alive.
        /// </summary>
        private void CheckSession(string sessionId)
        {
            DateTime lastUsed;
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out lastUsed))
                throw new ServiceFault("InvalidClientAccess", "The session was not issued by this service.");
            if (DateTime.UtcNow - lastUsed > SessionTimeout)
                throw new ServiceFault("InvalidSession", "The session has expired.");
            _sessions[sessionId] = DateTime.UtcNow;
        }

        #endregion

        #region Settings, location, client version

        public string GetSetting(string key)
        {
            string value;
            return Settings.TryGetValue(key, out value) ? value : null;
        }

        public Location GetLocation()
        {
            return Location;
        }

        public bool ValidateLocation(Location location)
        {
            return location != null && Regions.Contains(location.RegionCode) && !BlockedCountries.Contains(location.CountryCode);
        }

        public ApplicationVersion ClientIsCurrent(string clientVersion, string regionCode)
        {
            Version version;
            return new ApplicationVersion
            {
                ClientVersion = CurrentClientVersion,
                IsCurrent = Version.TryParse(clientVersion, out version) && version >= Version.Parse(CurrentClientVersion),
                DownloadLocation = _baseUrl + "download/" + regionCode + "/ImageUploaderSetup.cmd"
            };
        }

        #endregion

        #region Projects

        public bool CreateProject(string sessionId, Guid projectGuid, ProjectDetail project, JobStatus jobStatus, JobType jobType, ImageContentType imageContentType)
        {
            CheckSession(sessionId);
            if (project == null || Projects.ContainsKey(projectGuid))
                throw new ServiceFault("ProjectUpdate", "Project " + projectGuid + " exists already or has no SI number.");
            Projects[projectGuid] = new UploadProject { Detail = project, JobStatus = jobStatus, JobType = jobType, ImageContentType = imageContentType };
            return true;
        }

        public bool UpdateProjectStatus(string sessionId, Guid projectGuid, JobStatus jobStatus)
        {
            FindProject(sessionId, projectGuid).JobStatus = jobStatus;
            return true;
        }

        public bool UpdateProjectScan(string sessionId, Guid projectGuid, ScanDetails scanDetails)
        {
            FindProject(sessionId, projectGuid).ScanDetails = scanDetails;
            return true;
        }

        /// <summary>
        /// Stores the OS as the client knows it so far: none yet for a disk scan, "Unknown,,," or
        /// "CC" for whole-file uploads, a product name once found (the scan page sends it
        /// unchecked, so any value is taken).
        /// </summary>
        public bool UpdateProjectOperatingSystem(string sessionId, Guid projectGuid, string operatingSystem)
        {
            FindProject(sessionId, projectGuid).OperatingSystem = operatingSystem;
            return true;
        }

        public bool CreateProjectFile(string sessionId, Guid projectGuid, List<ProjectInfoFile> files)
        {
            CheckSession(sessionId);
            if (!Projects.ContainsKey(projectGuid))
                return false;
            Projects[projectGuid].Files.AddRange(files ?? new List<ProjectInfoFile>());
            return true;
        }

        public bool CreateProjectEventLog(string sessionId, Guid projectGuid, string eventTitle, string eventText, string level)
        {
            CheckSession(sessionId);
            if (!Projects.ContainsKey(projectGuid))
                return false;
            Events.Add(new ServiceEvent { ProjectGuid = projectGuid, Title = eventTitle, Text = eventText, Level = level, Time = DateTime.UtcNow });
            return true;
        }

        /// <summary>
        /// The content type and the disk type the user chose must be ones the settings offer.
        /// </summary>
        public string ValidateImage(string sessionId, ImageContentType imageContentType, string diskType)
        {
            CheckSession(sessionId);
            var contentTypes = Settings["ImageContentTypesDisplayed"].Split(';').Select(item => item.Split('=')[0]);
            bool supported = (imageContentType == ImageContentType.Unknown || contentTypes.Contains(((byte)imageContentType).ToString()))
                             && (string.IsNullOrEmpty(diskType) || Settings["DiskTypeList"].Split(';').Contains(diskType, StringComparer.OrdinalIgnoreCase));
            return supported ? string.Empty : "NotSupported";
        }

        public bool ValidateExportCompliance(string sessionId, string siNumber, Guid componentId, out bool allowDeDupUpload, out bool allowMonolithicUpload)
        {
            CheckSession(sessionId);
            var account = Accounts.FirstOrDefault(a => componentId != Guid.Empty ? a.Detail.componentID == componentId : a.Detail.SINumber == siNumber);
            allowDeDupUpload = account != null && account.AllowDeDupUpload;
            allowMonolithicUpload = account != null && account.AllowMonolithicUpload;
            return account != null && account.ExportCompliant;
        }

        /// <summary>
        /// An SI project is compliant when a CTM component with its SI number is.
        /// </summary>
        public bool ValidateGPTExportComplianceForCTM(string sessionId, string siNumber)
        {
            CheckSession(sessionId);
            return Accounts.Any(a => a.Detail.ProjectSourceTypeID == ProjectSourceTypeID.Ctm && a.Detail.SINumber == siNumber && a.ExportCompliant);
        }

        public SiNumberStatus GetSiNumberStatus(string sessionId, string siNumber, string region)
        {
            CheckSession(sessionId);
            return StatusOf(Accounts.FirstOrDefault(a => a.Detail.ProjectSourceTypeID == ProjectSourceTypeID.SIProject && a.Detail.SINumber == siNumber
                                                         && string.Equals(a.Detail.GptRegionId, region, StringComparison.OrdinalIgnoreCase)));
        }

        public SiNumberStatus GetCTMComponentStatus(string sessionId, Guid componentId)
        {
            CheckSession(sessionId);
            return StatusOf(Accounts.FirstOrDefault(a => a.Detail.ProjectSourceTypeID == ProjectSourceTypeID.Ctm && a.Detail.componentID == componentId));
        }

        /// <summary>
        /// Unknown: Error. Blocked: PreventUpload. An upload of it still scanning or uploading:
        /// InProgress. Otherwise Available.
        /// </summary>
        private SiNumberStatus StatusOf(AccountProject account)
        {
            if (account == null)
                return SiNumberStatus.Error;
            if (account.Blocked)
                return SiNumberStatus.PreventUpload;
            bool inProgress = Projects.Values.Any(p => p.Detail.ProjectSourceTypeID == account.Detail.ProjectSourceTypeID
                                                       && p.Detail.SINumber == account.Detail.SINumber && p.Detail.componentID == account.Detail.componentID
                                                       && (p.JobStatus == JobStatus.Scanning || p.JobStatus == JobStatus.InProgress));
            return inProgress ? SiNumberStatus.InProgress : SiNumberStatus.Available;
        }

        public List<ProjectDetail> GetProjectList(string sessionId, string email, string regionCode, out bool canContinue)
        {
            CheckSession(sessionId);
            return AccountList(email, ProjectSourceTypeID.SIProject, regionCode, out canContinue);
        }

        public List<ProjectDetail> GetCTMComponentList(string sessionId, string email, out bool canContinue)
        {
            CheckSession(sessionId);
            return AccountList(email, ProjectSourceTypeID.Ctm, null, out canContinue);
        }

        /// <param name="canContinue">Set when the e-mail has an account at all.</param>
        private List<ProjectDetail> AccountList(string email, ProjectSourceTypeID source, string regionCode, out bool canContinue)
        {
            var mine = Accounts.Where(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
            canContinue = mine.Count > 0;
            return mine.Where(a => a.Detail.ProjectSourceTypeID == source && (regionCode == null || a.Detail.GptRegionId == regionCode))
                       .Select(a => a.Detail).ToList();
        }

        /// <summary>
        /// Reads the DIAVersion element of the system summary and compares it with the minimum and
        /// the recommended version.
        /// </summary>
        public DIAvalidationResponse PetDIAStatus(string sessionId, PetDIARequest request)
        {
            CheckSession(sessionId);
            var response = new DIAvalidationResponse { minSupportedVersion = MinDiaVersion, recommendedVersion = RecommendedDiaVersion };
            Version detected = null;
            try
            {
                var element = XDocument.Parse(request.SystemSummary).Descendants().FirstOrDefault(e => e.Name.LocalName == "DIAVersion");
                if (element != null)
                    Version.TryParse(element.Value.Trim(), out detected);
            }
            catch (XmlException)
            {
            }

            var dia = new DIAEvent { eventName = DIAEventName.VERSION_NOT_FOUND, eventLevel = DIAvalidationStatus.ERROR, details = "No DIA version in the system summary." };
            if (detected != null)
            {
                response.detectedVersion = detected.ToString();
                if (detected < Version.Parse(MinDiaVersion))
                    dia = new DIAEvent { eventName = DIAEventName.VERSION_INVALID, eventLevel = DIAvalidationStatus.ERROR, details = "Below the minimum supported version." };
                else if (detected < Version.Parse(RecommendedDiaVersion))
                    dia = new DIAEvent { eventName = DIAEventName.VERSION_WARN, eventLevel = DIAvalidationStatus.WARNING, details = "Below the recommended version." };
                else
                    dia = new DIAEvent { eventName = DIAEventName.VERSION_VALID, eventLevel = DIAvalidationStatus.VALID, details = "Supported version." };
            }
            response.events = new List<DIAEvent> { dia };
            return response;
        }

        public void CreateDIAClientResponse(string sessionId, DIAvalidationResponse response, string siNumber, string region, DIAClientResponseEnum clientResponse)
        {
            CheckSession(sessionId);
            Events.Add(new ServiceEvent
            {
                Title = "DIA client response " + siNumber + " " + region,
                Text = clientResponse + " to " + response.events[0].eventName + " (detected " + response.detectedVersion + ")",
                Level = "Information", Time = DateTime.UtcNow
            });
        }

        private UploadProject FindProject(string sessionId, Guid projectGuid)
        {
            CheckSession(sessionId);
            UploadProject project;
            if (!Projects.TryGetValue(projectGuid, out project))
                throw new ServiceFault("ProjectUpdate", "Project " + projectGuid + " does not exist.");
            return project;
        }

        #endregion
    }
}
