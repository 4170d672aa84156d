// Stands in for the hosted backend SDK (Parse): a named role that an ACL can grant access to.
namespace Parse
{
	public class ParseRole : ParseObject
	{
		public ParseRole(string name, ParseACL acl) : base("_Role")
		{
			this["name"] = name;
			ACL = acl;
		}

		internal string Name
		{
			get { return Get<string>("name"); }
		}
	}
}
