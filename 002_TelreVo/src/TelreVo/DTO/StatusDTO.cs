namespace TelreVo.DTO
{
    public class StatusDTO
    {
        private bool id;
        private string name;

        public StatusDTO()
        {

        }

        public bool statusId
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
