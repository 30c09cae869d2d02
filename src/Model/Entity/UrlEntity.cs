/*
 * Holds a set of external addresses: a review page, a social page, a media player download page,
 * the home page, a support mail link and a full version download page. Each starts with a
 * hard-coded default that its setter can override, except Email, which has only a getter and so
 * keeps its initial value in every instance.
 */
namespace PhoneBrowseUI.Model.Entity
{
    public class UrlEntity
    {
        /// <summary>
        /// The fields are instance fields, not static, so changing a property on one UrlEntity
        /// leaves other instances at their defaults.
        /// </summary>
        private string _cNetPage =
            "http://download.cnet.com/PhoneBrowse/3000-18546_4-75755185.html#rateit";

        private string _faceBookPage = "http://www.facebook.com/examplevendor";

        private string _iTunesDownLoadUrl = "http://www.apple.com/itunes/download/";

        private string _homePage = "http://www.vendor.example/";

        private string _email = "mailto:support@vendor.example";

        private string _downFullVersionUrl = "http://www.vendor.example/product/full-pack.htm";

        public string CNetPage
        {
            get
            {
                return this._cNetPage;
            }
            set
            {
                this._cNetPage = value;
            }
        }

        public string FaceBookPage
        {
            get
            {
                return this._faceBookPage;
            }
            set
            {
                this._faceBookPage = value;
            }
        }

        public string ITunesDownLoadUrl
        {
            get
            {
                return this._iTunesDownLoadUrl;
            }
            set
            {
                this._iTunesDownLoadUrl = value;
            }
        }

        public string HomePage
        {
            get
            {
                return this._homePage;
            }
            set
            {
                this._homePage = value;
            }
        }

        public string Email
        {
            get
            {
                return this._email;
            }
        }

        public string DownFullVersionUrl
        {
            get
            {
                return this._downFullVersionUrl;
            }
            set
            {
                this._downFullVersionUrl = value;
            }
        }
    }
}
