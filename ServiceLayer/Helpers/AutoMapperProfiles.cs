/*
 * Registers AutoMapper maps between the persisted entity types, their DTOs and several report and
 * export row types. Most maps copy members with matching names, often in both directions through
 * ReverseMap. The hand-written members do three jobs. Some count vulnerabilities per severity.
 * Others flatten a vulnerability's host onto one row and then split that row back into a host and
 * a vulnerability. The rest fill breadcrumb objects by walking up the navigation chain. All maps
 * are built in the constructor, and the class holds no state of its own.
 */
using AutoMapper;
using FenveTix.Entities;
using FenveTix.Helpers.EnumCollection;
using ServiceLayer.CombinedClasses;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers.Excel;
using System.Linq;

namespace ServiceLayer.Helpers
{
    /// <summary>
    /// AutoMapper reads the CreateMap calls made in this constructor when the profile is added to a
    /// mapper configuration.
    /// </summary>
    public class AutoMapperProfiles : Profile
    {
        public AutoMapperProfiles()
        {
            // Each severity count keeps only the vulnerabilities whose SeverityNumber equals that
            // Severity member cast to int. For example, a host with two Critical vulnerabilities
            // and one Low one maps to a total of 3, a critical count of 2 and a low count of 1. A
            // SeverityNumber outside the five listed values is still counted in the total but
            // falls in no severity bucket.
            CreateMap<Host, HostDto>()
                .ForMember(dest => dest.NumberOfVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Count))
                .ForMember(dest => dest.NumberOfCriticalVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Where(x => x.SeverityNumber == (int)Severity.Critical).Count()))
                .ForMember(dest => dest.NumberOfHighVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Where(x => x.SeverityNumber == (int)Severity.High).Count()))
                .ForMember(dest => dest.NumberOfMediumVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Where(x => x.SeverityNumber == (int)Severity.Medium).Count()))
                .ForMember(dest => dest.NumberOfLowVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Where(x => x.SeverityNumber == (int)Severity.Low).Count()))
                .ForMember(dest => dest.NumberOfInformationalVulnerabilities, opt => opt.MapFrom(s => s.Vulnerabilities.Where(x => x.SeverityNumber == (int)Severity.Informational).Count()))
                .ReverseMap();

            CreateMap<Vulnerability, VulnerabilityDto>()
                .ReverseMap();

            // Flattens a vulnerability and its Host into a single row, so the Host navigation must
            // be loaded. Host members whose names clash with the vulnerability's get a Host
            // prefix. For example, Host.Description goes to HostDescription, while Description
            // stays the vulnerability's own.
            CreateMap<Vulnerability, HostVulnerabilityDto>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(s => s.Id))
                .ForMember(dest => dest.OperatingSystem, opt => opt.MapFrom(s => s.Host.OperatingSystem))
                .ForMember(dest => dest.Fqdn, opt => opt.MapFrom(s => s.Host.Fqdn))
                .ForMember(dest => dest.SystemType, opt => opt.MapFrom(s => s.Host.SystemType))
                .ForMember(dest => dest.NetbiosName, opt => opt.MapFrom(s => s.Host.NetbiosName))
                .ForMember(dest => dest.MacAddress, opt => opt.MapFrom(s => s.Host.MacAddress))
                .ForMember(dest => dest.HostDescription, opt => opt.MapFrom(s => s.Host.Description))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(s => s.Description))
                .ForMember(dest => dest.HostNotes, opt => opt.MapFrom(s => s.Host.Notes))
                .ForMember(dest => dest.IpSortValue, opt => opt.MapFrom(s => s.Host.IpSortValue))
                .ForMember(dest => dest.Ip, opt => opt.MapFrom(s => s.Host.Ip))
                .ForMember(dest => dest.HostName, opt => opt.MapFrom(s => s.Host.Name))
                .ForMember(dest => dest.HostTags, opt => opt.MapFrom(s => s.Host.Tags))
                ;

            // These maps match members by name only; a row's own host fields become the host's.
            CreateMap<HostVulnerabilityDto, Vulnerability>()
                .ForMember(dest => dest.Host, opt => opt.Ignore());
            // MemberList.None turns off the check that every HostDto member is configured. The
            // four prefixed row fields are renamed back to their host names, and every other
            // member is copied by matching name.
            CreateMap<HostVulnerabilityDto, HostDto>(MemberList.None)
                .ForMember(dest => dest.Name, opt => opt.MapFrom(s => s.HostName))
                .ForMember(dest => dest.Description, opt => opt.MapFrom(s => s.HostDescription))
                .ForMember(dest => dest.Notes, opt => opt.MapFrom(s => s.HostNotes))
                .ForMember(dest => dest.Tags, opt => opt.MapFrom(s => s.HostTags));
            // Host is ignored, so only the row's flat fields reach the query data. Any host object
            // must be attached separately.
            CreateMap<HostVulnerabilityDto, ReportQueryData>()
                .ForMember(dest => dest.Host, opt => opt.Ignore());
            // ReverseMap copies same-named members in both directions. A member added to one type
            // but not the other is simply not copied.
            CreateMap<ReportQueryData, ReportQueryDataFullTable>()
                .ReverseMap();
            CreateMap<ReportQueryData, FenveTix.SqliteLabDataEntities.SqliteLabData>()
                .ReverseMap();
            


            // Walks from Vulnerability through Host and Assessment up to Project, so those
            // navigations must be loaded for the names to be filled. This map keeps the default
            // destination check, which requires every BreadcrumbDto member to be mapped.
            CreateMap<Vulnerability, BreadcrumbDto>()
               .ForMember(dest => dest.VulnerabilityId, opt => opt.MapFrom(s => s.Id))
               .ForMember(dest => dest.VulnerabilityName, opt => opt.MapFrom(s => s.PluginName))
               .ForMember(dest => dest.HostId, opt => opt.MapFrom(s => s.Host.Id))
               .ForMember(dest => dest.HostName, opt => opt.MapFrom(s => s.Host.Name))
               .ForMember(dest => dest.AssessmentId, opt => opt.MapFrom(s => s.Host.AssessmentId))
               .ForMember(dest => dest.AssessmentName, opt => opt.MapFrom(s => s.Host.Assessment.Name))
               .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(s => s.Host.Assessment.ProjectId))
               .ForMember(dest => dest.ProjectName, opt => opt.MapFrom(s => s.Host.Assessment.Project.Name))
               ;

           

            // A host-level breadcrumb fills only the host, assessment and project fields.
            // MemberList.None allows the vulnerability fields to stay at their defaults.
            CreateMap<Host, BreadcrumbDto>(MemberList.None)
                           .ForMember(dest => dest.HostId, opt => opt.MapFrom(s => s.Id))
                           .ForMember(dest => dest.HostName, opt => opt.MapFrom(s => s.Name))
                           .ForMember(dest => dest.AssessmentId, opt => opt.MapFrom(s => s.AssessmentId))
                           .ForMember(dest => dest.AssessmentName, opt => opt.MapFrom(s => s.Assessment.Name))
                           .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(s => s.Assessment.ProjectId))
                           .ForMember(dest => dest.ProjectName, opt => opt.MapFrom(s => s.Assessment.Project.Name))
                           ;




           

            // An assessment-level breadcrumb fills only the assessment and project fields.
            CreateMap<Assessment, BreadcrumbDto>(MemberList.None)
                .ForMember(dest => dest.AssessmentId, opt => opt.MapFrom(s => s.Id))
                .ForMember(dest => dest.AssessmentName, opt => opt.MapFrom(s => s.Name))
                .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(s => s.ProjectId))
                .ForMember(dest => dest.ProjectName, opt => opt.MapFrom(s => s.Project.Name))
                ;

            // A project-level breadcrumb fills only the project fields.
            CreateMap<Project, BreadcrumbDto>(MemberList.None)
               .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(s => s.Id))
               .ForMember(dest => dest.ProjectName, opt => opt.MapFrom(s => s.Name))
               ;

            // SelectMany joins the vulnerabilities of every host before counting. For example,
            // hosts with 2 and 3 vulnerabilities give 5. Only the critical, high, medium and low
            // counts are configured on this map.
            CreateMap<Assessment, AssessmentDto>()
                .ForMember(dest => dest.NumberOfHosts, opt => opt.MapFrom(s => s.Hosts.Count))
                .ForMember(dest => dest.NumberOfVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Count()))
                .ForMember(dest => dest.NumberOfCriticalVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Critical).Count()))
                .ForMember(dest => dest.NumberOfHighVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.High).Count()))
                .ForMember(dest => dest.NumberOfMediumVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Medium).Count()))
                .ForMember(dest => dest.NumberOfLowVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Low).Count()))                
                .ReverseMap();

            // Uses the same counting as the assessment DTO map but also fills the informational
            // count. There is no ReverseMap, so statistics map only from an assessment.
            CreateMap<Assessment, StatisticsDto>()
               .ForMember(dest => dest.NumberOfHosts, opt => opt.MapFrom(s => s.Hosts.Count()))
               .ForMember(dest => dest.NumberOfVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Count()))
               .ForMember(dest => dest.NumberOfCriticalVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Critical).Count()))
               .ForMember(dest => dest.NumberOfHighVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.High).Count()))
               .ForMember(dest => dest.NumberOfMediumVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Medium).Count()))
               .ForMember(dest => dest.NumberOfLowVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Low).Count()))
               .ForMember(dest => dest.NumberOfInformationalVulnerabilities, opt => opt.MapFrom(s => s.Hosts.SelectMany(x => x.Vulnerabilities).Where(x => x.SeverityNumber == (int)Severity.Informational).Count()))               
               ;

            CreateMap<Project, ProjectDto>()
                .ReverseMap();

            // The password fields and IsUserAdministrator are never filled from the entity. On the
            // reverse map the entity's Email is taken from the DTO's UserName, so both hold the
            // same value after mapping back.
            CreateMap<FenveTix.Entities.ApplicationUser, UserDto>()
                .ForMember(dest => dest.Password, opt => opt.Ignore())
                .ForMember(dest => dest.ConfirmPassword, opt => opt.Ignore())
                .ForMember(dest => dest.IsUserAdministrator, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(dest => dest.Email, opt => opt.MapFrom(s => s.UserName))
                ;
            // Plain two-way copy by member name.
            CreateMap<Template, TemplateDto>()
                .ReverseMap();

            // Only the registered file name is stored; the rest is read from the licence file.
            CreateMap<License, LicenseDto>(MemberList.None)
                .ReverseMap();

            // Plain two-way copy by member name, as are the exporter, transform, merge and
            // transform input maps below.
            CreateMap<Importer, ImporterDto>()
                .ReverseMap();

            CreateMap<Exporter, ExporterDto>()
                .ReverseMap();

            CreateMap<Transform, TransformDto>()
                .ReverseMap();

            CreateMap<TransformTextRewrite, TransformTextRewriteDto>()
                .ReverseMap();
            // MemberList.Source makes configuration validation check that every member of the
            // source DTO is used, not every member of the edit type.
            CreateMap<TransformTextRewriteDto, TransformTextRewriteDtoEdit>(MemberList.Source);

            CreateMap<Merge, MergeDto>()
                .ReverseMap();


            CreateMap<TransformInput, TransformInputDto>()
                .ReverseMap();

            // TransformName is read from the Transform navigation, so it is filled only when
            // Transform is loaded.
            CreateMap<ProjectTransformLog, ProjectTransformLogDto>()
                .ForMember(dest => dest.TransformName, opt => opt.MapFrom(s => s.Transform.Name))
                .ReverseMap();

            // MemberList.None lets a text rewrite set just the vulnerability members whose names
            // match its own. Every other vulnerability member is left unmapped.
            CreateMap<TransformTextRewrite, Vulnerability>(MemberList.None);

            // Host is ignored here as well, so the exported query table row gets only the flat
            // fields.
            CreateMap<ReportQueryData, FenveTix.SqliteExporterEntities.QueryTable>()
               .ForMember(dest => dest.Host, opt => opt.Ignore())
                ;


            // ReportType is ignored when mapping from the entity, so its value on the DTO is not
            // taken from the stored profile.
            CreateMap<FenveTix.Entities.ExcelExportProfile, ExcelExportProfileDto>()
                .ForMember(dest => dest.ReportType, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
