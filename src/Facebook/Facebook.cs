/*
 * Plain data holders for Facebook users, leaderboard rows, invitable friends and app requests.
 * FacebookManager's deserializers fill them from Graph API JSON, and the UI managers add the
 * downloaded pictures. Every string field starts as an empty string and every picture starts as
 * null.
 */
using UnityEngine;
using SimpleJSON;
using Facebook.Unity;

namespace Facebook
{
    public class Profile
    {
        /// <summary>
        /// DeserializeProfile and DeserializeFriendProfiles fill this from the "id" field. They
        /// fill FirstName and LastName from "first_name" and "last_name".
        /// </summary>
        protected string id							= string.Empty;
        protected string firstName					= string.Empty;
        protected string lastName					= string.Empty;
        protected string email						= string.Empty;
        protected Texture2D picture					= null;

        public string Id 							 	{ get{ return this.id; } set{ this.id = value; } }
        public string FirstName 				 		{ get{ return this.firstName; } set{ this.firstName = value; } }
        public string LastName 				   		{ get{ return this.lastName; } set{ this.lastName = value; } }
        public string Email									{ get{ return this.email; } set{ this.email = value; } }
        public Texture2D Picture						{ get{ return this.picture; } set{ this.picture = value; } }
    }

    public class LeaderboardEntry 
    {
        protected string id							= string.Empty;
        protected string name						= string.Empty;
        /// <summary>
        /// DeserializeScores reads the score with SimpleJSON's AsInt.
        /// </summary>
        protected int score							= 0;
        protected Texture2D picture					= null;
        /// <summary>
        /// LeaderboardManager sets this to the entry's zero-based position in the order the scores
        /// arrive: 0, 1, 2.
        /// </summary>
        public int RankLoc							= 0;

        public string Id 							 	{ get{ return this.id; } set{ this.id = value; } }
        public string Name 							 	{ get{ return this.name; } set{ this.name = value; } }
        public int Score 								{ get{ return this.score; } set{ this.score = value; } }
        public Texture2D Picture						{ get{ return this.picture; } set{ this.picture = value; } }
    }

    public class InvitableFriend 
    {
        protected string id							= string.Empty;
        protected string name						= string.Empty;
        /// <summary>
        /// Copied from the friend's "picture.data.url" field. InvitableFriendsManager downloads it
        /// into Picture, and its rows are built only after every friend's Picture is non-null.
        /// </summary>
        protected string pictureURL					= string.Empty;
        protected Texture2D picture					= null;

        public string Id 					    		 	{ get{ return this.id; } set{ this.id = value; } }
        public string Name 							 	{ get{ return this.name; } set{ this.name = value; } }
        public string PictureURL			 			{ get{ return this.pictureURL; } set{ this.pictureURL = value; } }
        public Texture2D Picture						{ get{ return this.picture; } set{ this.picture = value; } }
    }

    public class AppRequest
    {
        protected string id							= string.Empty;
        protected string fromName					= string.Empty;
        protected string fromId						= string.Empty;
        /// <summary>
        /// DeserializeAppRequests copies the request's "data" field here, and it keeps only
        /// requests whose "data" is present.
        /// </summary>
        protected string actionType					= string.Empty;
        protected string message					= string.Empty;
        protected Texture2D picture					= null;

        public string Id 							 	{ get{ return this.id; } set{ this.id = value; } }
        public string FromId 							 	{ get{ return this.fromId; } set{ this.fromId = value; } }
        public string FromName 							{ get{ return this.fromName; } set{ this.fromName = value; } }
        public string ActionType 							{ get{ return this.actionType; } set{ this.actionType = value; } }
        public string Message 							 	{ get{ return this.message; } set{ this.message = value; } }
        public Texture2D Picture						{ get{ return this.picture; } set{ this.picture = value; } }
    }
}
