namespace AlfrescoNetClient
{
    /// <summary>
    /// Represents a person inside the repository
    /// </summary>
    public class Person
    {
        private string name = "";
        private string uuid = "";
        private string lastName="";
        private string firstName="";
        private string email="";

        /// <summary>
        /// Construct the person
        /// </summary>
        /// <param name="name">Name of the person</param>
        /// <param name="uuid">the uniqui alfresco id of the person</param>
        public Person(string name, string uuid)
        {
            // The short form leaves first name, last name and email empty rather than null.
            this.name = name;
            this.uuid = uuid;
        }

        /// <summary>
        /// Construct the person extended info
        /// </summary>
        /// <param name="name">Name of the person</param>
        /// <param name="uuid">the uniqui alfresco id of the person</param>
        /// <param name="firstname">firstname</param>
        /// <param name="lastname">lastname</param>
        /// <param name="email">email</param>
        public Person(string name, string uuid, string firstname, string lastname, string email)
        {
            this.name = name;
            this.uuid = uuid;
            this.firstName = firstname;
            // Sets the value through the LastName property, which only assigns the field, so the
            // result is the same as setting it directly.
            this.LastName = lastname;
            this.email = email;
        }

        #region Properties
        /// <summary>
        /// the users name
        /// </summary>
        public string Name
        {
            // All members are settable after construction, so a Person is not immutable.
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// the uuid assigned by alfresco
        /// </summary>
        public string Uuid
        {
            get { return uuid; }
            set { uuid = value; }
        }

        /// <summary>
        /// the surname of the user
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        /// <summary>
        /// the fistname of the user
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        /// <summary>
        /// the email of the user
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        #endregion
    }
}
