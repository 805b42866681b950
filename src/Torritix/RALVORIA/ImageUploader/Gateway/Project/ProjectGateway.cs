using System;
using System.Collections.Generic;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project
{
    /// <summary>
    /// Project records on the server: the user's SI numbers and CTM components, their checks, and
    /// the projects the uploads create. Every call carries the session of the login.
    /// </summary>
    public class ProjectGateway : IDisposable
    {
        /// <summary>
        /// One channel, created with the gateway and closed only by Dispose.
        /// </summary>
        private readonly ServiceChannel<IProjectService> _service = new ServiceChannel<IProjectService>("ProjectService");

        /// <summary>
        /// Read on every call, so a new login or CloseSession applies to gateways that already
        /// exist.
        /// </summary>
        private static string Session
        {
            get { return AuthenticationGateway.SessionId; }
        }

        public bool CreateProject(ProjectData project)
        {
            // A null Status throws NullReferenceException inside the call, which ServiceChannel
            // passes on unwrapped.
            return _service.Call(s => s.CreateProject(Session, project.ProjectGuid, project.ProjectDetail, project.Status.JobStatus,
                                                      project.Status.JobType, project.ImageContentType));
        }

        public bool UpdateProjectStatus(ProjectData project)
        {
            // Sends only the job status; the job type goes with CreateProject.
            return _service.Call(s => s.UpdateProjectStatus(Session, project.ProjectGuid, project.Status.JobStatus));
        }

        public bool UpdateProjectScan(ProjectData project)
        {
            return _service.Call(s => s.UpdateProjectScan(Session, project.ProjectGuid, project.ScanDetails));
        }

        public bool UpdateProjectOperatingSystem(ProjectData project)
        {
            // A null ScanDetails throws before any request is sent.
            return _service.Call(s => s.UpdateProjectOperatingSystem(Session, project.ProjectGuid, project.ScanDetails.OS));
        }

        /// <summary>
        /// Stores the files read from the image (system summary, partition XML) with the project.
        /// </summary>
        public bool CreateProjectFile(ProjectData project)
        {
            return _service.Call(s => s.CreateProjectFile(Session, project.ProjectGuid, project.ProjectInfoFile));
        }

        public bool CreateProjectEventLog(Guid projectGuid, string eventTitle, string eventText, LogLevelType level)
        {
            // The level travels as its enum member name, so renaming a member changes what the
            // server receives.
            return _service.Call(s => s.CreateProjectEventLog(Session, projectGuid, eventTitle, eventText, level.ToString()));
        }

        /// <param name="unsupportedMessage">Set to "NotSupported" when the service refuses the image.</param>
        public bool ValidateImage(ProjectData project, ref string unsupportedMessage)
        {
            unsupportedMessage = _service.Call(s => s.ValidateImage(Session, project.ImageContentType, project.UserSelectedDiskType));
            // Any non-empty answer, not only "NotSupported", counts as unsupported.
            return unsupportedMessage.Length == 0;
        }

        /// <summary>
        /// Also stores which kinds of upload the project allows.
        /// </summary>
        public bool ValidateExportCompliance(ProjectData project)
        {
            // The locals take the out values inside the lambda; when the call throws, the project
            // keeps its previous flags.
            bool allowDeDup = false, allowMonolithic = false;
            bool isValid = _service.Call(s => s.ValidateExportCompliance(Session, project.ProjectDetail.SINumber, project.ProjectDetail.componentID,
                                                                         out allowDeDup, out allowMonolithic));
            project.AllowDeDupUpload = allowDeDup;
            project.AllowMonolithicUpload = allowMonolithic;
            return isValid;
        }

        public bool ValidateGPTExportComplianceForCTM(ProjectData project)
        {
            return _service.Call(s => s.ValidateGPTExportComplianceForCTM(Session, project.ProjectDetail.SINumber));
        }

        public SiNumberStatus GetSiNumberStatus(string siNumber, string region)
        {
            return _service.Call(s => s.GetSiNumberStatus(Session, siNumber, region));
        }

        public SiNumberStatus GetCTMComponentStatus(Guid componentId)
        {
            return _service.Call(s => s.GetCTMComponentStatus(Session, componentId));
        }

        public List<ProjectDetail> GetProjectList(string email, string regionCode, ref bool canContinue)
        {
            // canContinue is set only when the call returns; a thrown call leaves it as the caller
            // passed it.
            bool found = false;
            var projects = _service.Call(s => s.GetProjectList(Session, email, regionCode, out found));
            canContinue = found;
            return projects;
        }

        public List<ProjectDetail> GetCTMComponentList(string email, ref bool canContinue)
        {
            // As in GetProjectList, canContinue is untouched when the call throws.
            bool found = false;
            var components = _service.Call(s => s.GetCTMComponentList(Session, email, out found));
            canContinue = found;
            return components;
        }

        public DIAvalidationResponse PetDIAStatus(PetDIARequest request)
        {
            return _service.Call(s => s.PetDIAStatus(Session, request));
        }

        public void CreateDIAClientResponse(DIAvalidationResponse response, string siNumber, string region, DIAClientResponseEnum clientResponse)
        {
            _service.Call(s => s.CreateDIAClientResponse(Session, response, siNumber, region, clientResponse));
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
