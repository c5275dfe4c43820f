/*
 * Holds one permission's numeric id, name and active flag; every accessor reads or writes its
 * backing field directly with no checks.
 */
namespace TelreVo.DTO
{
    public class PermissionsDTO
    {
        private int permission_Id;
        private string name;
        /// <summary>
        /// Defaults to false, so a freshly built instance reports the permission as inactive until
        /// isActive is set.
        /// </summary>
        private bool active;

        public PermissionsDTO()
        {

        }

        public int permissionId
        {
            get
            {
                return permission_Id; 
            }

            set
            {
                permission_Id = value;
            }
        }

        public string permissionName
        {
            get
            {
                return name; 
            }

            set
            {
                name = value;
            }
        }

        public bool isActive
        {
            get
            {
                return active; 
            }

            set
            {
                active = value;
            }
        }
    }
}
