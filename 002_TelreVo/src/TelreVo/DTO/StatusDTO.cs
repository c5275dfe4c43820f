/*
 * Holds a status id and name with direct pass-through accessors; an unset instance has statusId 0
 * and a null statusName.
 */
namespace TelreVo.DTO
{
    public class StatusDTO
    {
        private int id;
        private string name;

        public StatusDTO()
        {

        }

        public int statusId
        {
            get
            {
                return id; 
            }

            set
            {
                id = value;
            }
        }

        public string statusName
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
    }
}
