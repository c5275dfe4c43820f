/*
 * Holds a printer's id, name, IP text and port; values are stored exactly as given.
 */
namespace TelreVo.DTO
{
    public class PrinterDTO
    {
        private int id;
        private string name;
        /// <summary>
        /// Stored as a plain string; nothing here parses or checks that it is a valid address.
        /// </summary>
        private string ipAddress;
        /// <summary>
        /// An int, so values outside the 0 to 65535 TCP port range are accepted without error; an
        /// unset port reads 0.
        /// </summary>
        private int portNumber;

        public PrinterDTO()
        {

        }

        public int printerId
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

        public string printerName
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

        public string ip
        {
            get
            {
                return ipAddress; 
            }

            set
            {
                ipAddress = value;
            }
        }

        public int port
        {
            get
            {
                return portNumber; 
            }

            set
            {
                portNumber = value;
            }
        }
    }
}
