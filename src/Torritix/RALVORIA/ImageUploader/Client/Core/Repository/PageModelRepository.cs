using System.Collections.Generic;
using Torritix.RALVORIA.ImageUploader.Client.Pages;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    /// <summary>
    /// The wizard's steps in order. Once the scan has started there is no way back.
    /// </summary>
    public class PageModelRepository : IModelRepository
    {
        public List<Page> GetAll()
        {
            return new List<Page>
            {
                new Page(typeof(LoginPage), typeof(LoginViewModel), false),
                new Page(typeof(SiSelectionPage), typeof(SiSelectionViewModel), true),
                new Page(typeof(CCUploadPage), typeof(CCUploadViewModel), true),
                new Page(typeof(ImageSelectionPage), typeof(ImageSelectionViewModel), true),
                new Page(typeof(ImageSelectionDetailPage), typeof(ImageSelectionDetailViewModel), true),
                new Page(typeof(PartitionPage), typeof(PartitionViewModel), true),
                new Page(typeof(SataSelectionPage), typeof(SataViewModel), true),
                new Page(typeof(SummaryPage), typeof(SiSummaryViewModel), true),
                new Page(typeof(ScanPage), typeof(ScanViewModel), false),
                new Page(typeof(ScanSummaryPage), typeof(ScanSummaryViewModel), false),
                new Page(typeof(UploadPage), typeof(UploadViewModel), false),
                new Page(typeof(UploadCompletePage), typeof(CompleteViewModel), false)
            };
        }
    }
}
