using Evvavan.Resources;
using System;
using System.Collections.Generic;

namespace Evvavan.Model.Project
{
    /// <summary>
    /// Model of the template Resources/Templates/RemarkReport.cshtml (named there by its @model
    /// line): the project's remarks per element and the report's labels, read in the interface
    /// language when the report is created.
    /// </summary>
    public class RemarkReport
    {
        public string ProjectName { get; set; }
        public DateTime ProjectDate { get; set; }
        public DateTime DocumentDate { get; set; }

        /// <summary>
        /// Remarks keyed by element, newest first, as EvvavanProject.ProjectComments groups them.
        /// </summary>
        public Dictionary<string, List<EvvavanProjectComment>> Elements { get; set; }

        public string RemarksLabel { get; } = lang.RemarkReportRemarks;
        public string ProjectDateLabel { get; } = lang.RemarkReportProjectDate;
        public string DocumentDateLabel { get; } = lang.RemarkReportDocumentDate;
        public string ElementTypeLabel { get; } = lang.RemarkReportElementType;
        public string CommentLabel { get; } = lang.RemarkReportComment;
        public string CompletedLabel { get; } = lang.RemarkReportCompletedTitle;
        public string CompletedText { get; } = lang.RemarkReportCompleted;
        public string Footer { get; } = lang.RemarkReportFooter;

        public static RemarkReport Create(EvvavanProject project)
        {
            return new RemarkReport
            {
                ProjectName = project.Name,
                ProjectDate = project.Created,
                DocumentDate = DateTime.Now,
                Elements = project.ProjectComments
            };
        }
    }
}
