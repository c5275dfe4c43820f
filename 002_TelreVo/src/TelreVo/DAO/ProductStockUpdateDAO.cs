/*
 * Writes a stock quantity received for one product into the local ProductStock table. It updates
 * the existing row, or inserts a new one when none exists. Every failure is logged under a tag for
 * its exception type and reported as false.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.SqlClient;
using System.Data;

namespace TelreVo.DAO
{
    public class ProductStockUpdateDAO : BaseDA
    {
        public ProductStockUpdateDAO()
        {

        }
        public bool UpdateProductStockInLocal(ProductStockUpdateClass productStockUpdateResponse, int productId)
        {
            bool isSuccess = false;
            try
            {
                using (var baseDA = new BaseDA())
                {
                    // Because of FirstOrDefault, if several rows share this product id, only the
                    // first one returned is updated.
                    var productStock = baseDA.PTDB.ProductStock.Where(pr => pr.ProductId == productId).FirstOrDefault();
                    if (productStock != null)
                    {
                        // Both branches copy stockQuantity as it arrives and stamp UpdatedDateTime
                        // with local time, so the row holds the latest server value rather than an
                        // adjustment to the old one.
                        productStock.InStock = productStockUpdateResponse.stockQuantity;
                        productStock.UpdatedDateTime = DateTime.Now;
                        baseDA.PTDB.SaveChanges();
                    }
                    else
                    {
                        ProductStock productStockNew = new ProductStock();
                        productStockNew.ProductId = productId;
                        productStockNew.InStock = productStockUpdateResponse.stockQuantity;
                        productStockNew.UpdatedDateTime = DateTime.Now;
                        baseDA.PTDB.ProductStock.Add(productStockNew);
                        baseDA.PTDB.SaveChanges();
                    }
                }
                // Execution reaches this point only after SaveChanges succeeds in either branch. A
                // null response throws when stockQuantity is read and is logged under tag (4).
                isSuccess = true;
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(2)", ex.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(4)", ex.ToString(), "");
            }

            return isSuccess;

        }

    }
}
