/*
 * Answers a game's query for one property of the current user by name and returns it as a string.
 * Each value is read from the user held by the PipeManager singleton at the time of the call.
 */
using System;
using seldanix.Pipe;

namespace seldanix.Pipe
{
    class FunctionsHandler : GameCommHandler
    {
        public const string CurrentUser_Email = "CurrentUser.Email";
        public const string CurrentUser_NickName = "CurrentUser.NickName";
        public const string CurrentUser_ID = "CurrentUser.ID";
        public const string CurrentUser_Gender = "CurrentUser.Gender";

        public string handle(string data)
        {
            // Trimming lets a query such as " CurrentUser.ID " with padding still match its
            // constant.
            data = data.Trim();
            string msg = "";
            switch (data)
            {
                case CurrentUser_Email:
                    msg = PipeManager.GetInstance().CurrentUser.Email;
                    break;
                case CurrentUser_NickName:
                    msg = PipeManager.GetInstance().CurrentUser.NickName;
                    break;
                case CurrentUser_ID:
                    msg = PipeManager.GetInstance().CurrentUser.Id.ToString();
                    break;
                case CurrentUser_Gender:
                    msg = PipeManager.GetInstance().CurrentUser.Gender.ToString();
                    break;
                // Names that match no constant leave msg empty, so the caller gets an empty string
                // instead of an error.
                default:
                    break;
            }
            return msg;
        }
    }
}
