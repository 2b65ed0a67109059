/*
 * Wraps the in-app billing plugin to list store products, buy a single level or the all-levels
 * bundle, and restore past purchases. It then records each owned product as a PURCH1 to PURCH7
 * setting in the local database. Product IDs come from a lookup on platform and app flags in
 * GetAllProductsIDForApp and GetProductIDForLevel, and UnlockPurchasedLevel maps the same IDs back
 * to setting keys. Each billing operation connects first and disconnects in a finally block, so no
 * connection outlives the method. Failures are written to the console and reported through
 * ServerHelper without awaiting, and PurchaseItem also leaves a user-facing message in the shared
 * ErrorMessage field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using SQLite;
using Shared;
using Shared.Model;
using CommunityToolkit.Maui.Core.Extensions;
using Shared.Server;

namespace Shared.Helpers
{
    public static class InAppPurchaseHelper
    {
        /// <summary>
        /// Holds the user-facing text from the last PurchaseItem call. It is reset to empty at the
        /// start of every PurchaseItem that gets past the simulator check, and it is set only for
        /// the four store errors mapped there.
        /// </summary>
        public static string ErrorMessage;

        /// <summary>
        /// Returns the store's product info for the all-levels ID, plus the ID for levelNum when
        /// single-level buying is shown and that level has an ID. For example, on Android with the
        /// Gram flag and level 3, it asks for all_levels_one_time_purch and
        /// level_three_one_time_purch. It returns null in the simulator, when billing is
        /// unsupported or not connected, or after a caught billing error.
        /// </summary>
        public static async Task<List<InAppBillingProduct>> GetProductDescriptions(int levelNum)
        {
            if (Global.IsSimulator)
            {
                // In the simulator there is no store, so after a two-second pause it unlocks every
                // level as if the all-levels product were bought, and returns null instead of a
                // product list.
                await Task.Delay(2000);
                UnlockPurchasedLevel(InAppPurchaseHelper.GetAllProductsIDForApp()).GetAwaiter().GetResult();
                return null;
            }

            //We can always purchase the "all" level
            string[] productIDs = { InAppPurchaseHelper.GetAllProductsIDForApp() };

            //When ShowSingleLevelPurchaseButton is set, the user also gets the option
            //of buying only this specific level instead of all levels at once.
            if (Global.ShowSingleLevelPurchaseButton)
            {
                string singleLevelProdID = InAppPurchaseHelper.GetProductIDForLevel(levelNum);
                // GetProductIDForLevel returns an empty string for levels or platforms with no
                // single-level product, and in that case only the all-levels ID is requested.
                if (!string.IsNullOrEmpty(singleLevelProdID))
                {
                    productIDs = new string[] { InAppPurchaseHelper.GetAllProductsIDForApp(), singleLevelProdID };
                }
            }

            // This outer handler only sees exceptions raised outside the inner try, such as
            // reading IsSupported or Current. It logs and reports them, then rethrows to the
            // caller instead of returning null.
            try
            {
                // Check if in-app billing is supported

                if (!CrossInAppBilling.IsSupported)
                {
                    _ = ServerHelper.SendCommentFireAndForget("Purch error 8b", "GetProductDescriptions - !CrossInAppBilling.IsSupported");
                    return null;
                }

                var billing = CrossInAppBilling.Current;
                try
                {
                    //  Connect to billing service: this operation takes 2-3 seconds on average!
                    var connected = await billing.ConnectAsync(true);
                    // An early return here still passes through the finally below, so
                    // DisconnectAsync runs on every path once Current has been read.
                    if (!connected)
                    {
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 5b", "Cant purch, not connected");
                        return null;
                    }

                    // ToList materialises the store's result so it can be both logged line by line
                    // and returned to the caller.
                    var items = (await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIDs)).ToList();
                    items.ForEach(o => Console.WriteLine(o.Description ?? ""));

                    return items;
                }
                catch (InAppBillingPurchaseException ex)
                {
                    string errorStrings = "";
                    // Builds the list of requested IDs with a comma after each one, e.g. two IDs
                    // give "a,b,", so the report shows which products were asked for.
                    foreach (var str in productIDs.ToList())
                    {
                        errorStrings = errorStrings + str + ",";
                    }
                    var rule = $"Get product description error (A): (prod ids: {errorStrings}) {ex}";
                    Console.WriteLine(rule);

                    _ = ServerHelper.SendCommentFireAndForget("Purch error 1", rule);
                }
                catch (Exception ex)
                {
                    var rule = $"Get product description error (B): {ex}";
                    Console.WriteLine(rule);

                    _ = ServerHelper.SendCommentFireAndForget("Purch error 2", rule);
                }
                finally
                {
                    // Disconnect, it is okay if we never connected
                    await billing.DisconnectAsync();
                }
            }
            catch (Exception ex)
            {
                var rule = $"Get product description error (C): {ex}";
                Console.WriteLine(ex);

                _ = ServerHelper.SendCommentFireAndForget("Purch error 3", rule);

                throw;
            }

            // Reached only after one of the inner catch blocks has run, so a logged billing error
            // reaches the caller as null.
            return null;
        }

        /// <summary>
        /// Buys one product and, on success, finalizes the transaction and unlocks the matching
        /// levels before returning the state the store reported. Every other path returns Failed.
        /// Public callers reach it through PurchaseLevel or PurchaseAll.
        /// </summary>
        private static async Task<PurchaseState> PurchaseItem(string productId)
        {
            if (Global.IsSimulator)
            {
                // In the simulator a purchase always fails, whereas GetProductDescriptions and
                // RestorePurchases unlock levels there.
                return PurchaseState.Failed;
            }


            // Cleared so that a message from an earlier failed attempt is not shown after this
            // one.
            ErrorMessage = "";
            if (!CrossInAppBilling.IsSupported)
            {
                _ = ServerHelper.SendCommentFireAndForget("Purch error 8a", "Purch item - !CrossInAppBilling.IsSupported");
                return PurchaseState.Failed;
            }

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    _ = ServerHelper.SendCommentFireAndForget("Purch error 5a", "Cant purch, not connected");
                    return PurchaseState.Failed;
                }

                //try purchase 
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                //possibility that a null came back or that a Failed purchase was returned
                if (purchase == null) // as it turns out, a canceled purchase is also returned here
                {
                    _ = ServerHelper.SendCommentFireAndForget("Purch error 6", "Purch null, user canceled purchase?");

                    return PurchaseState.Failed;
                }

                //prepare purchase for a user
                await billing.FinalizePurchaseAsync(new[] { purchase.TransactionIdentifier });

                // Levels are unlocked only after FinalizePurchaseAsync completes. If finalizing
                // throws, the catch blocks return Failed and no setting is written.
                await UnlockPurchasedLevel(productId).ConfigureAwait(false);

                //else purchase successful!!
                return purchase.State;

            }
            catch (InAppBillingPurchaseException ex)
            {
                var errorString = string.Empty;
                // Only these four store errors produce a message for the user. Any other
                // PurchaseError leaves errorString empty, so ErrorMessage keeps the empty value
                // set at the start.
                switch (ex.PurchaseError)
                {
                    // Specific error to handle
                    case PurchaseError.AppStoreUnavailable:
                        errorString = "Currently the app store seems to be unavailable. Try again later.";
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 7a", errorString);
                        break;
                    case PurchaseError.BillingUnavailable:
                        errorString = "Billing seems to be unavailable, please try again later.";
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 7b", errorString);
                        break;
                    case PurchaseError.PaymentInvalid:
                        errorString = "Payment seems to be invalid, please try again.";
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 7c", errorString);
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        errorString = "Payment does not seem to be enabled/allowed, please try again.";
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 7d", errorString);
                        break;
                }

                // Both branches return Failed. The only difference is whether ErrorMessage now
                // carries a message for the user.
                if (string.IsNullOrWhiteSpace(errorString))
                {
                    return PurchaseState.Failed;
                }

                ErrorMessage = errorString;

                return PurchaseState.Failed;
            }
            catch (Exception ex)
            {
                var rule = $"Purchase item error: {ex}";
                Console.WriteLine(rule);

                _ = ServerHelper.SendCommentFireAndForget("Purch error 4", rule);

                return PurchaseState.Failed;
            }
            finally
            {
                // Disconnect, it is okay if we never connected
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Asks the store for every past in-app purchase and unlocks the levels for each one in the
        /// Purchased or Restored state. It returns Purchased if at least one purchase qualified. It
        /// returns Failed for a null or empty result, for no connection, or for a caught error. In
        /// the simulator it first unlocks all levels and then still continues through the store
        /// path below.
        /// </summary>
        public static async Task<PurchaseState> RestorePurchases()
        {
            if (Global.IsSimulator)
            {
                await UnlockPurchasedLevel(InAppPurchaseHelper.GetAllProductsIDForApp()).ConfigureAwait(false);
            }

            try
            {
                if (!CrossInAppBilling.IsSupported)
                {
                    _ = ServerHelper.SendCommentFireAndForget("Purch error 8c", "RestorePurchases - !CrossInAppBilling.IsSupported");
                    return PurchaseState.Failed;
                }
                var billing = CrossInAppBilling.Current;
                try
                {
                    var connected = await billing.ConnectAsync(true);
                    if (!connected)
                    {
                        _ = ServerHelper.SendCommentFireAndForget("Purch error 5d", "Cant purch, not connected");
                        return PurchaseState.Failed;
                    }
                    //check purchases
                    var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                    // Starts as Failed and is switched to Purchased by the loop below when a
                    // qualifying purchase is unlocked.
                    var returnResult = PurchaseState.Failed;
                    if (purchases == null)
                    {
                        return PurchaseState.Failed;
                    }


                    //Restore Puchases example also at this link: https://github.com/jamesmontemagno/InAppBillingPlugin 
                    purchases
                        .ToList()
                        .ForEach((purchase) =>
                        {
                            if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.Restored)
                            {
                                // The lambda passed to ForEach is not async, so each unlock is
                                // waited on synchronously, one product after another.
                                UnlockPurchasedLevel(purchase.ProductId).GetAwaiter().GetResult();
                                returnResult = PurchaseState.Purchased;
                            }
                        });

               
                    return returnResult;

                }
                catch (Exception ex)
                {
                    // Any error inside this block is handled here, with no separate
                    // InAppBillingPurchaseException branch. After logging and reporting, the
                    // method falls through to the final Failed.
                    var rule = $"Restore purchases error: {ex}";
                    Console.WriteLine(rule);

                    _ = ServerHelper.SendCommentFireAndForget("Purch error 3", rule);
                }
                finally
                {
                    // Disconnect, it is okay if we never connected
                    await billing.DisconnectAsync();
                }
            }
            catch (Exception ex)
            {
                // The outer handler only writes to the console and rethrows, with no server
                // report.
                Console.WriteLine(ex);


                throw;
            }

            return PurchaseState.Failed;
        }

        /// <summary>
        /// A levelNum with no product ID for the current platform produces an empty ID, which is
        /// passed to PurchaseItem unchanged.
        /// </summary>
        public static async Task<PurchaseState> PurchaseLevel(int levelNum)
        {
            return await PurchaseItem(GetProductIDForLevel(levelNum)).ConfigureAwait(false);    
        }

        public static async Task<PurchaseState> PurchaseAll()
        {
            return await PurchaseItem(InAppPurchaseHelper.GetAllProductsIDForApp()).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the all-levels product ID from the platform and app flags, checked in this order,
        /// so if several pairs matched, the first one would win. The Android Korean case and any
        /// unmatched combination return "NA".
        /// </summary>
        public static string GetAllProductsIDForApp()
        {
            if (Global.IsIOS && Global.IsKorean)
                return "com.korean.all";
            if (Global.IsIOS && Global.IsGram)
                return "com.learnjapanese.all";
            if (Global.IsIOS && Global.IsKanji)
                return "com.learnjapanese_kanji.all";
            if (Global.IsAndroid && Global.IsKorean)
                return "NA";
            if (Global.IsAndroid && Global.IsGram)
                return "all_levels_one_time_purch";
            if (Global.IsAndroid && Global.IsKanji)
                return "all_levels_one_time_purch";

            return "NA";

        }

        /// <summary>
        /// Maps a level number to its single-level product ID for the current platform and app. iOS
        /// Korean always returns the all-levels ID and Android Korean returns empty. Levels outside
        /// an app's range also return empty, e.g. level 6 in the iOS Kanji app. Android Kanji and
        /// Gram use identical IDs for levels 1 to 5.
        /// </summary>
        public static string GetProductIDForLevel(int levelNum)
        {
            if (Global.IsIOS && Global.IsKorean)
            {
                return "com.korean.all";  //Only one purchase ID exists here
            }

            //Gram
            if (Global.IsIOS && Global.IsGram)
            {
                switch (levelNum)
                {
                    case 1:
                        return "com.learnjapanese.level1";
                    case 2:
                        return "com.learnjapanese.level2";
                    case 3:
                        return "com.learnjapanese.level3";
                    case 4:
                        return "com.learnjapanese.level4";
                    case 5:
                        return "com.learnjapanese.level5";
                    case 6:
                        return "com.learnjapanese.level6";
                    case 7:
                        return "com.learnjapanese.level7";
                    default:
                        return "";
                }
            }

            //Kanji
            if (Global.IsIOS && Global.IsKanji)
            {
                switch (levelNum)
                {
                    case 1:
                        return "com.learnjapanese_kanji.level1";
                    case 2:
                        return "com.learnjapanese_kanji.level2";
                    case 3:
                        return "com.learnjapanese_kanji.level3";
                    case 4:
                        return "com.learnjapanese_kanji.level4";
                    case 5:
                        return "com.learnjapanese_kanji.level5";
                    default:
                        return "";
                }
            }




            if (Global.IsAndroid && Global.IsKorean)
            {
                return "";
            }

            //Kanji
            if (Global.IsAndroid && Global.IsKanji)
            {
                switch (levelNum)
                {
                    case 1:
                        return "level_one_one_time_purch";
                    case 2:
                        return "level_two_one_time_purch";
                    case 3:
                        return "level_three_one_time_purch";
                    case 4:
                        return "level_four_one_time_purch";
                    case 5:
                        return "level_five_one_time_purch";
                    default:
                        return "";
                }
            }

            //Gram
            if (Global.IsAndroid && Global.IsGram)
            {
                switch (levelNum)
                {
                    case 1:
                        return "level_one_one_time_purch";
                    case 2:
                        return "level_two_one_time_purch";
                    case 3:
                        return "level_three_one_time_purch";
                    case 4:
                        return "level_four_one_time_purch";
                    case 5:
                        return "level_five_one_time_purch";
                    case 6:
                        return "level_six_one_time_purch";
                    case 7:
                        return "level_seven_one_time_purch";
                    default:
                        return "";
                }
            }

            return "";
        }

        /// <summary>
        /// Writes the value "1" to the PURCH setting for each level the product grants. A
        /// single-level ID sets one key, e.g. level_three_one_time_purch sets PURCH3. The iOS Gram
        /// and Kanji IDs for the same level share a key. An unrecognised ID, including empty, "NA"
        /// or null, writes nothing.
        /// </summary>
        private static async Task UnlockPurchasedLevel(string productId)
        {
            switch (productId)
            {
                case "com.learnjapanese.level1":
                case "com.learnjapanese_kanji.level1":
                    await DB.UpdateSettingToNumericValue("PURCH1", "1");
                    break;

                case "com.learnjapanese.level2":
                case "com.learnjapanese_kanji.level2":
                    await DB.UpdateSettingToNumericValue("PURCH2", "1");
                    break;

                case "com.learnjapanese.level3":
                case "com.learnjapanese_kanji.level3":
                    await DB.UpdateSettingToNumericValue("PURCH3", "1");
                    break;

                case "com.learnjapanese.level4":
                case "com.learnjapanese_kanji.level4":
                    await DB.UpdateSettingToNumericValue("PURCH4", "1");
                    break;

                case "com.learnjapanese.level5":
                case "com.learnjapanese_kanji.level5":
                    await DB.UpdateSettingToNumericValue("PURCH5", "1");
                    break;

                case "com.learnjapanese.level6":
                    await DB.UpdateSettingToNumericValue("PURCH6", "1");
                    break;

                case "com.learnjapanese.level7v2":
                    await DB.UpdateSettingToNumericValue("PURCH7", "1");
                    break;



                case "level_one_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH1", "1");
                    break;

                case "level_two_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH2", "1");
                    break;

                case "level_three_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH3", "1");
                    break;

                case "level_four_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH4", "1");
                    break;

                case "level_five_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH5", "1");
                    break;

                case "level_six_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH6", "1");
                    break;

                case "level_seven_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH7", "1");
                    break;




                // Any all-levels ID, on either platform, sets all seven keys, including levels
                // that an app has no single product for.
                case "com.learnjapanese.all":
                case "com.learnjapanese_kanji.all":
                case "com.korean.all":
                case "all_levels_one_time_purch":
                    await DB.UpdateSettingToNumericValue("PURCH1", "1");
                    await DB.UpdateSettingToNumericValue("PURCH2", "1");
                    await DB.UpdateSettingToNumericValue("PURCH3", "1");
                    await DB.UpdateSettingToNumericValue("PURCH4", "1");
                    await DB.UpdateSettingToNumericValue("PURCH5", "1");
                    await DB.UpdateSettingToNumericValue("PURCH6", "1");
                    await DB.UpdateSettingToNumericValue("PURCH7", "1");
                    break;
            }
        }
    }
}
