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
            bool IsSuccess = false;
            try
            {
                using (var baseDA = new BaseDA())
                {
                    var productStock = baseDA.PTDB.ProductStock.Where(pr => pr.ProductId == productId).FirstOrDefault();
                    if (productStock != null)
                    {
                        productStock.InStock = productStockUpdateResponse.stockQuantity;
                        productStock.UpdatedDateTime = Convert.ToDateTime(DateTime.Now);
                        baseDA.PTDB.SaveChanges();
                    }
                    else
                    {
                        ProductStock productStockNew = new ProductStock();
                        productStockNew.ProductId = productId;
                        productStockNew.InStock = productStockUpdateResponse.stockQuantity;
                        productStockNew.UpdatedDateTime = Convert.ToDateTime(DateTime.Now);
                        baseDA.PTDB.ProductStock.Add(productStockNew);
                        baseDA.PTDB.SaveChanges();
                    }
                }
                IsSuccess = true;
            }
            catch (DbEntityValidationException qvEx)
            {
                foreach (var eve in qvEx.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException qvEx)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(2)", qvEx.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException qvEx)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(3)", qvEx.ToString(), "");
            }
            catch (Exception determine)
            {
                AppLog.Error("ProductStockUpdateDAO", "UpdateProductStockInLocal(4)", determine.ToString(), "");
            }

            return IsSuccess;

        }

    }
}
