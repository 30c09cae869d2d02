/*
 * Builds the summary shown after a media transfer, and all of its work runs in the constructor. It
 * reads the media and playlist counts from the transfer result singleton and formats them with
 * localized singular or plural text into one ResultDetailViewModel. It then picks a template key
 * into TempName and adds the model to TransCountCollection. It also fills LikeFackBookTips from a
 * localized format string and the product name. Each property setter raises OnPropertyChanged so
 * bound views refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PhoneBrowseUI.ViewModel
{
    public class ResultViewModel : ViewModelBase
    {
        private Model.Entity.UrlEntity urlEntity = new Model.Entity.UrlEntity();

        private String _likeFackBookTips = "";

        public String LikeFackBookTips
        {
            get { return _likeFackBookTips; }
            set
            {
                _likeFackBookTips = value;
                OnPropertyChanged("LikeFackBookTips");
            }
        }

        //Whether to show CNet.
        private Visibility _cnetVisibility;

        public Visibility CnetVisibility
        {
            get { return _cnetVisibility; }
            set
            {
                _cnetVisibility = value;
                OnPropertyChanged("CnetVisibility");
            }
        }

        private string _transResultMessage = "";

        public string TransResultMessage
        {
            get { return _transResultMessage; }
            set
            {
                _transResultMessage = value;
                OnPropertyChanged("TransResultMessage");
            }
        }

        private string _tempName;

        public string TempName
        {
            get { return _tempName; }
            set
            {
                _tempName = value;
                OnPropertyChanged("TempName");
            }
        }

        private ObservableCollection<ResultDetailViewModel> _transCountCollection;

        public ObservableCollection<ResultDetailViewModel> TransCountCollection
        {
            get { return _transCountCollection; }
            set
            {
                _transCountCollection = value;
                OnPropertyChanged("TransCountCollection");
            }
        }

        private void LikefackbookTips()
        {
            // If the resource is missing or empty, LikeFackBookTips keeps its initial empty
            // string; otherwise the product name fills the format placeholder.
            string tempvalue = Utilities.LanguageResManager.GetResourceValue("Result_Like_Fackbook");
            if (!string.IsNullOrEmpty(tempvalue))
            {
                ToolsHelper.RegisterInfo.SoftwareInfo software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                LikeFackBookTips = string.Format(tempvalue, software.ProductName);
            }
        }

        public ResultViewModel()
        {
            LikefackbookTips();

            CalrivioPodLib.Transfer.MediaTrans.ResultSingleton resultSingleton
                = CalrivioPodLib.Transfer.MediaTrans.ResultSingleton.getInstence();

            int TransSuccessCount = resultSingleton.MediaSuccessCount;
            int TransFaildCount = resultSingleton.MediaFaildCount;
            int TransExistCount = resultSingleton.MediaExsitCount;
            int TransIgnoreCount = resultSingleton.MediaIgnoreCount;
            // The skipped total adds existing, ignored and failed items, so failures are counted
            // both here and in FailCount. For example, 2 existing, 1 ignored and 3 failed give 6
            // skipped.
            int AlSkippedCount = TransExistCount + TransIgnoreCount + TransFaildCount;

            int PlaySuccessCount = resultSingleton.PlaylistSuccessCount;
            int PlayFaildCount = resultSingleton.PlaylistFaildCount;
            int PlayExistCount = resultSingleton.PlaylistExsitCount;
            int PlayIgnoreCount = resultSingleton.PlaylistIgnoreCount;

            bool IsContainPlaylist = false;

            ResultDetailViewModel model = null;
            // Whether playlists are included depends only on whether the playlist result list has
            // entries, and that choice picks the ResultDetailViewModel constructor and the
            // template family below.
            if (resultSingleton.PlaylistResultInfoList.Count > 0)
            {
                IsContainPlaylist = true;
                model = new ResultDetailViewModel(resultSingleton.ResultInfoList, resultSingleton.PlaylistResultInfoList);
            }
            else
            {
                model = new ResultDetailViewModel(resultSingleton.ResultInfoList);
            }
            // The plural resource is used only when the count is above 1, so both 0 and 1 take the
            // singular text; 3 gives "3" followed by the Items resource.
            model.SuccessCount =
                (TransSuccessCount > 1)
                    ? TransSuccessCount + Utilities.LanguageResManager.GetResourceValue("Message_Result_Items")
                    : TransSuccessCount + Utilities.LanguageResManager.GetResourceValue("Message_Result_Item");
            model.MessageContent =
                (TransSuccessCount > 1)
                    ? Utilities.LanguageResManager.GetResourceValue("Message_Result_Havebeen")
                    : Utilities.LanguageResManager.GetResourceValue("Message_Result_Hasbeen");

            model.FailCount = TransFaildCount.ToString();
            model.SkippedCount = AlSkippedCount.ToString();
            model.ProductName = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;

            // The playlist count shown is the number of entries in the playlist result list, not
            // the singleton's playlist success counter.
            int PlaySucceCount = resultSingleton.PlaylistResultInfoList.Count;
            model.PlaylistCount = (PlaySucceCount > 1)
                ? PlaySucceCount + Utilities.LanguageResManager.GetResourceValue("Message_Result_Playlists")
                : PlaySucceCount + Utilities.LanguageResManager.GetResourceValue("Message_Result_Playlist");
            // A new instance always starts with a null collection, so it is created here through
            // the setter, which raises the change notification.
            if (TransCountCollection == null)
            {
                TransCountCollection = new ObservableCollection<ResultDetailViewModel>();
            }

            // "All success" requires at least one success and nothing skipped. With 5 successes
            // and 0 skipped the plain case gives TransAllSuccessTemp, while 0 successes and 0
            // skipped falls to TransSuccessOrSkipTemp.
            if (IsContainPlaylist)
            {
                if (TransSuccessCount != 0 && AlSkippedCount == 0)
                {
                    TempName = "TransAllSuccessOrPlayListTemp";
                }
                else
                {
                    TempName = "TransSuccessOrSkipAndPlaylistTemp";
                }
            }
            else
            {
                if (TransSuccessCount != 0 && AlSkippedCount == 0)
                {
                    TempName = "TransAllSuccessTemp";
                }
                else
                {
                    TempName = "TransSuccessOrSkipTemp";
                }
            }

            // After construction the collection holds exactly this one model.
            TransCountCollection.Add(model);
        }
    }
}
