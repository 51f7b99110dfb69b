using Talvitec.Model;
using Talvitec.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Talvitec.Common
{
    public class ShoppingCartOperations
    {
        /// <summary>
        /// True only when the save reports more than zero rows.
        /// </summary>
        public async Task<bool> AddPacktoCart(ShoppingCart cart)
        {
            if (await App.Database.Cart_SavePackge(cart) > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> RemovePackfromCart(ShoppingCart cart)
        {
            // A null lookup means no matching pack, so nothing is deleted and false is returned.
            var res = App.Database.Cart_GetRemovingPack(cart);
            if(res!=null)
            {
                await App.Database.Cart_DeletePackage(res);
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Same rules as the subscribe cart, applied to the separate unsubscribe cart.
        /// </summary>
        public async Task<bool> AddPacktoUnsubscribeCart(UnsubscribeShoppingCart cart)
        {
            if (await App.Database.UnsubscribeCart_SavePackge(cart) > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> RemovePackfromUnsubscribeCart(UnsubscribeShoppingCart cart)
        {
            var res = App.Database.UnsubscribeCart_GetRemovingPack(cart);
            if (res != null)
            {
                await App.Database.UnsubscribeCart_DeletePackage(res);
                return true;
            }
            return false;
        }
    }
}
