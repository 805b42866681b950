/*
 * Declares the WCF contracts the client calls through ServiceChannel: sign-in and session
 * keep-alive, server settings, location, client version check, and project operations. All five
 * share the contract namespace from URLs so their SOAP messages match the server's. Every project
 * operation takes the session id as its first argument, while the settings, location and version
 * contracts take none.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;

namespace Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy
{
    // Contracts of the upload web services, each served at {ServiceUrl}<name without I>.svc over
    // basic HTTP (SOAP 1.1). Calls after the login carry the session the login returned.

    [ServiceContract(Namespace = URLs.ContractNamespace)]
    public interface IAuthenticationService
    {
        /// <returns>The new session, or null when the user or password is wrong.</returns>
        [OperationContract]
        string AuthenticateUser(string userName, string password, string countryCode);

        /// <summary>
        /// Not marked one-way, so the client still waits for the server's empty reply, and a
        /// problem with the session can reach it only as a fault.
        /// </summary>
        [OperationContract]
        void SendHeartbeat(string sessionId);

        /// <summary>
        /// Takes the session id that AuthenticateUser returned.
        /// </summary>
        [OperationContract]
        void CloseSession(string sessionId);
    }

    [ServiceContract(Namespace = URLs.ContractNamespace)]
    public interface ISettingsService
    {
        /// <returns>The setting's text, or null for an unknown key.</returns>
        [OperationContract]
        string GetSetting(string key);
    }

    [ServiceContract(Namespace = URLs.ContractNamespace)]
    public interface IGeoLocationService
    {
        [OperationContract]
        Location GetLocation();

        /// <summary>
        /// Takes the same Location type that GetLocation returns and answers yes or no.
        /// </summary>
        [OperationContract]
        bool ValidateLocation(Location location);
    }

    [ServiceContract(Namespace = URLs.ContractNamespace)]
    public interface IClientDownloadService
    {
        /// <summary>
        /// Takes the client's version as text together with a region code.
        /// </summary>
        [OperationContract]
        ApplicationVersion ClientIsCurrent(string clientVersion, string regionCode);
    }

    [ServiceContract(Namespace = URLs.ContractNamespace)]
    public interface IProjectService
    {
        /// <summary>
        /// The project Guid is an argument rather than a reply, so the client chooses it and uses
        /// it in the later calls of this contract.
        /// </summary>
        [OperationContract]
        bool CreateProject(string sessionId, Guid projectGuid, ProjectDetail project, JobStatus jobStatus, JobType jobType, ImageContentType imageContentType);

        [OperationContract]
        bool UpdateProjectStatus(string sessionId, Guid projectGuid, JobStatus jobStatus);

        [OperationContract]
        bool UpdateProjectScan(string sessionId, Guid projectGuid, ScanDetails scanDetails);

        [OperationContract]
        bool UpdateProjectOperatingSystem(string sessionId, Guid projectGuid, string operatingSystem);

        /// <summary>
        /// The whole list goes in one request message; the client's MaxReceivedMessageSize limits
        /// only replies, not what is sent.
        /// </summary>
        [OperationContract]
        bool CreateProjectFile(string sessionId, Guid projectGuid, List<ProjectInfoFile> files);

        [OperationContract]
        bool CreateProjectEventLog(string sessionId, Guid projectGuid, string eventTitle, string eventText, string level);

        /// <returns>"NotSupported" when the service does not take the image, else empty.</returns>
        [OperationContract]
        string ValidateImage(string sessionId, ImageContentType imageContentType, string diskType);

        /// <summary>
        /// The two out flags come back as extra elements of the same SOAP reply, so one call yields
        /// all three values.
        /// </summary>
        [OperationContract]
        bool ValidateExportCompliance(string sessionId, string siNumber, Guid componentId, out bool allowDeDupUpload, out bool allowMonolithicUpload);

        /// <summary>
        /// Takes only the session and SI number, with no component id or out flags.
        /// </summary>
        [OperationContract]
        bool ValidateGPTExportComplianceForCTM(string sessionId, string siNumber);

        /// <summary>
        /// Looks the status up by SI number and region; GetCTMComponentStatus returns the same type
        /// by component id.
        /// </summary>
        [OperationContract]
        SiNumberStatus GetSiNumberStatus(string sessionId, string siNumber, string region);

        [OperationContract]
        SiNumberStatus GetCTMComponentStatus(string sessionId, Guid componentId);

        /// <param name="canContinue">False when the e-mail has no account.</param>
        [OperationContract]
        List<ProjectDetail> GetProjectList(string sessionId, string email, string regionCode, out bool canContinue);

        /// <summary>
        /// Same shape as GetProjectList, with the same out flag, but without a region code.
        /// </summary>
        [OperationContract]
        List<ProjectDetail> GetCTMComponentList(string sessionId, string email, out bool canContinue);

        /// <summary>
        /// Its reply type DIAvalidationResponse is the one CreateDIAClientResponse takes back
        /// together with a DIAClientResponseEnum.
        /// </summary>
        [OperationContract]
        DIAvalidationResponse PetDIAStatus(string sessionId, PetDIARequest request);

        /// <summary>
        /// Declared void but not one-way, so the call still waits for the reply and faults still
        /// reach the client.
        /// </summary>
        [OperationContract]
        void CreateDIAClientResponse(string sessionId, DIAvalidationResponse response, string siNumber, string region, DIAClientResponseEnum clientResponse);
    }
}
