/*
 * Lets the user pick a line of business (Desktop, Notebook or All-in-One) for a CC upload and
 * stores it as the LOB value on the shared ProjectData. The SelectedItem index and the Items list
 * stay aligned: index 0 is the Select prompt, and 1, 2 and 3 map to Desktop, Notebook and
 * AllinOne. Activate refreshes the bindings and sets the project up as a non-monolithic directory
 * image of type CCUpload. Each change of selection reports Ready or Incomplete to the workflow.
 */
namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    using System.Collections.Generic;

    using Core.Models;
    using Core.Workflow;
    using Properties;



    public class CCUploadViewModel : PageViewModelBase
   {
        public CCUploadViewModel()
        {
        }

        public override void Activate()
        {
            base.Activate();

            // Raised on every activation so bound controls reread the list and the index from
            // ProjectData, which may have changed while the page was inactive.
            OnPropertyChanged("Items");
            OnPropertyChanged("SelectedItem");

            // A line that is still None reports Incomplete and a chosen line reports Ready, the
            // same mapping the SelectedItem setter uses for index 0 versus the others.
            if (ProjectData.LOB == LOBType.None)
            {
                OnWorkCompleted(WorkState.Incomplete);
            }
            else
            {
                OnWorkCompleted(WorkState.Ready);
            }

            if (ProjectData != null)
            {
                // These four values set the image settings for this flow whatever an earlier page
                // chose: directory content, CCUpload type, not monolithic, and "CC" as the
                // discovered operating system.
                ProjectData.ImageContentType = ImageContentType.Directory;
                ProjectData.ImageType = ImageType.CCUpload;
                ProjectData.IsMonolithic = false;
                ProjectData.OperatingSystemDiscovered = "CC";
            }
        }

        public override bool RequiresDisplay
        {
            get
            {
                // Reading this property has a side effect: a line of business not yet chosen is
                // set to Notebook before the page decides whether it is shown.
                if (ProjectData.LOB == LOBType.None)
                {
                    ProjectData.LOB = LOBType.Notebook;
                }
                // The page is shown only when the CCUpload flag is set and the region is neither
                // EMEA nor AMF; ToUpper makes the compare case-insensitive, so "emea" also hides
                // it.
                return ProjectData.CCUpload && ProjectData.ProjectDetail.GptRegionId.ToUpper() != "EMEA" && ProjectData.ProjectDetail.GptRegionId.ToUpper() != "AMF";
            }
        }

        public override bool RequiresWork
        {
            // Work stays required until a real line of business is chosen.
            get { return SelectedItem == 0; } // if selected item is Select
        }

        public override bool ValidateMoveNext
        {
            get
            {
                // This page never blocks Next by its own validation; readiness is reported through
                // OnWorkCompleted instead.
                return true;
            }
        }

        public override void Reset()
        {
            // Going back to index 0 runs the setter, so LOB becomes None and the page reports
            // Incomplete.
            SelectedItem = 0;                      
        }

        public List<string> Items
        {
            get {
                if (ProjectData == null)
                {
                    return new List<string>();
                }

                // Country codes 47 and 158 get the list without the All-in-One entry; every other
                // code, including null, gets all four entries.
                if (ProjectData.ProjectDetail.GptCountryCode == "47" || ProjectData.ProjectDetail.GptCountryCode == "158")
                {
                    return new List<string> { Resources.Enum_DiskFormat_Select, Resources.Desktop, Resources.Notebook };
                }
                else
                {
                    return new List<string> { Resources.Enum_DiskFormat_Select, Resources.Desktop, Resources.Notebook, Resources.AllinOne };
                }
            }
        }

        public int SelectedItem
        {
            get
            {
                if (ProjectData == null)
                {
                    return 0;
                }

                // Maps the stored LOB to a list index; None or any other value reads back as 0,
                // the Select prompt.
                if (ProjectData.LOB == LOBType.Desktop)
                {
                    return 1;
                }
                else if (ProjectData.LOB == LOBType.Notebook)
                {
                    return 2;
                }
                else if (ProjectData.LOB == LOBType.AllinOne)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                //Update the LOB on ProjectData
                if (value == 1)
                {
                    ProjectData.LOB = LOBType.Desktop;
                }
                else if (value == 2)
                {
                    ProjectData.LOB = LOBType.Notebook;
                }
                else if (value == 3)
                {
                    ProjectData.LOB = LOBType.AllinOne;
                }
                else
                {
                    ProjectData.LOB = LOBType.None;
                }

                if (value == 0) //If selected item is "Select"
                {
                    OnWorkCompleted(WorkState.Incomplete);
                }
                else
                {
                    OnWorkCompleted(WorkState.Ready);
                }

                // Notifies after the LOB is written, so a binding that rereads SelectedItem gets
                // the index mapped back from the new LOB.
                OnPropertyChanged("SelectedItem");
            }
        }
        
    }
}
