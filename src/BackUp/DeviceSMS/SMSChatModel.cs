/*
 * A plain holder for one chat thread's identifying fields and its list of messages. It has no
 * logic: every property reads or writes its backing field directly.
 */
namespace PhoneBrowseUI.BackUp.DeviceSMS
{
    using System.Collections.Generic;

    public class SMSChatModel
    {
        /// <summary>
        /// The chat GUID, handle id and handle service start as empty strings, so their getters
        /// return "" until they are set. _chatIdentifier starts as null.
        /// </summary>
        private string _chatGuid = "";
        private string _chatIdentifier;
        private string _handleId = "";
        private string _handleService = "";
        /// <summary>
        /// Defaults to 0 until it is assigned.
        /// </summary>
        private int _rowId;
        /// <summary>
        /// Starts null and nothing here creates it, so a caller must assign a list before adding
        /// messages through MsgModelList.
        /// </summary>
        private List<MessageModel> _msgModelList;

        public string ChatGuid
        {
            get
            {
                return this._chatGuid;
            }
            set
            {
                this._chatGuid = value;
            }
        }

        public string ChatIdentifier
        {
            get
            {
                return this._chatIdentifier;
            }
            set
            {
                this._chatIdentifier = value;
            }
        }

        public string HandleId
        {
            get
            {
                return this._handleId;
            }
            set
            {
                this._handleId = value;
            }
        }

        public string HandleService
        {
            get
            {
                return this._handleService;
            }
            set
            {
                this._handleService = value;
            }
        }

        public List<MessageModel> MsgModelList
        {
            get
            {
                return this._msgModelList;
            }
            set
            {
                this._msgModelList = value;
            }
        }

        public int RowId
        {
            get
            {
                return this._rowId;
            }
            set
            {
                this._rowId = value;
            }
        }
    }
}
