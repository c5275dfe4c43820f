/*
 * Keeps the ClientInfo sync mark and writes one client record received from the server, inserting
 * it when its ClientId is new and overwriting every field otherwise. The two save methods report
 * in opposite senses: SaveClientInfo returns true on failure, while UpdateSyncDateTime returns
 * true on success.
 */
using System;
using System.Linq;
using TelreVo.DTO;
using PTEntityModel;
using TelreVo.Common;

namespace TelreVo.DAO
{
    public class ClientDetailDAO : BaseDA
    {
        public ClientDetailDAO() : base()
        {
        }

        public DateTime GetClientInfoLastSyncDate()
        {
            // A missing ClientInfo row yields CoreHelper.DefaultDateTime; more than one row makes
            // SingleOrDefault throw.
            DateTime? syncDate = PTDB.SyncDetails.Where(p => p.TableName == "ClientInfo").Select(p => p.LastSyncDate).SingleOrDefault();
            return syncDate.HasValue ? Convert.ToDateTime(syncDate) : CoreHelper.DefaultDateTime;
        }

        public bool SaveClientInfo(ClientDetailDTO clientData)
        {
            bool isTransactionError = false;
            try
            {
                // Upsert by ClientId; FirstOrDefault takes the first match if several rows share
                // the id.
                ClientDetails clientDetails = PTDB.ClientDetails.Where(m => m.ClientId == clientData.clientId).FirstOrDefault();
                if (clientDetails == null)
                {
                    // The entity is added before its fields are filled; the context tracks it, so
                    // the single SaveChanges below inserts the complete row.
                    clientDetails = new ClientDetails() { ClientId = clientData.clientId };
                    PTDB.ClientDetails.Add(clientDetails);
                }
                // Every field, null values included, overwrites the stored one.
                clientDetails.ClientName = clientData.clientName;
                clientDetails.ClientNumber = clientData.clientNumber;
                clientDetails.Address = clientData.address;
                clientDetails.ZipCode = clientData.zip;
                clientDetails.PhoneNumber = clientData.phoneNumber;
                clientDetails.Location = clientData.location;
                clientDetails.Email = clientData.email;
                clientDetails.Url = clientData.url;
                clientDetails.ClientImage = clientData.clientImage;
                clientDetails.Comment = clientData.comment;
                clientDetails.IsActive = clientData.isActive;
                clientDetails.IsDeleted = clientData.isDeleted;
                PTDB.SaveChanges();
            }
            catch (Exception ex)
            {
                // This is an error flag: true means the save failed and was logged with the client
                // id.
                isTransactionError = true;
                AppLog.Error("ClientDetailDAO", "SaveClientInfo", "Error in record - ClientID: " + clientData.clientId + ", Error Message: " + ex.ToString(), "");
            }
            return isTransactionError;
        }

        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isTransactionSucceeded = false;
            try
            {
                // All ClientInfo rows get the new date; zero rows still returns true.
                foreach (var record in PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ClientInfo"))
                    record.LastSyncDate = updateSyncDate;
                PTDB.SaveChanges();
                isTransactionSucceeded = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("ClientDetailDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isTransactionSucceeded;
        }
    }
}
