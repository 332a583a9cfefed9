/*
 * Reports the document that a running Visio instance has open. CheckForProcess accepts only
 * processes named "VISIO", in any letter case. GetDocumentInfo then attaches to the running
 * "Visio.Application" COM object, reads the FullName of its active document, and returns a
 * DocumentInfo grouped by that file's folder. The finally block releases the application COM
 * reference whether the read succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Common.Win32.COM;
namespace Plugins.Visio
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Permanent)]
    public class VisioRetriever : DocumentRetreiverBase
    {
        private const uint ServerCallRetryLater = 2147549450u;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "VISIO", StringComparison.InvariantCultureIgnoreCase);
        }

        private readonly Dictionary<string, DocumentInfo> visioFiles = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo()
        {
            dynamic application = null;
            try
            {
                application = MarshalEx.GetActiveObject("Visio.Application");
                dynamic activeDocument = ReflectionDynamicWrapperExtension.AsDynamic(application).ActiveDocument;
                dynamic documentPath = ReflectionDynamicWrapperExtension.AsDynamic(activeDocument).FullName;
                // A null or empty FullName returns null, so no document is reported.
                if (string.IsNullOrEmpty(documentPath))
                    return null;
                return new DocumentInfo
                {
                    DocumentGroupName = Path.GetDirectoryName(documentPath),
                    DocumentName = documentPath,
                    DocumentType = "Visio document"
                };
            }
            finally
            {
                // This is null when GetActiveObject throws, so there is nothing to release.
                if (application != null)
                    Marshal.ReleaseComObject(application);
            }
        }
    }
}
