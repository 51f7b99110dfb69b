namespace Talvitec.Common
{
    
    /// <summary>
    /// Shared literals: route names, request method names, response keys and payment mode values.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// A static initializer runs once, so this holds the time of first use in yyyy-MM-dd HH:mm
        /// form, not the current time.
        /// </summary>
        public static string currentDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        #region FTAConstants
        /// <summary>
        /// Unlike the const members, these are mutable static fields and are not inlined into
        /// callers.
        /// </summary>
        public static string MYFTA = "MY FTA";
        public static string FTAButtonTypeSubmit = "Submit";
        public static string FTAButtonTypeUpdate = "Update";
        public static string EmptyPackageName = "Dear subscriber, Kindly subscribe a base pack to renew inactive subscription";        
        #endregion FTAConstants
        public const string AppName = "www.dthprovider.example";
        public const string RechargePage = "quickrecharge";
        public const string LoginPage = "login";
        public const string PackagePage = "addons";
        public const string OffersPage = "offers";


        #region API_KeyValues

        /// <summary>
        /// Both values are text: GstPercent includes the "%" sign, and pincodeLength must be parsed
        /// before use as a number.
        /// </summary>
        public static string GstPercent = "18%";
        public static string pincodeLength = "6";
        public static string CallCustomerService = "0000000000";

        /// <summary>
        /// Each spelling is a separate key with its own string, so merging two of them changes the
        /// text that is looked up.
        /// </summary>
        public const string Response = "Response";
        public const string Responce = "Responce";
        public const string Success = "Success";
        public const string Sucess = "Sucess";
        /// <summary>
        /// The casing is crossed: Data holds "data" and data holds "Data".
        /// </summary>
        public const string Data = "data";
        public const string data = "Data";
        public const string Service_Type = "Service_Type";
        public const string SR_Type = "SR_Type";
        public const string Failure = "Failure";

        #endregion

        #region APIConstants
        public const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        #region ServerAPIURl
        /// <summary>
        /// Every base URL ends with "/", so a name appended to it needs no leading slash.
        /// </summary>
        public const string BaseAPIUrl = "http://api.dthprovider.example/hybridapipp/prodapi.asmx/";        
        public const string BaseAPIUrl2 = "http://api.dthprovider.example/hybridwebapicmspp/api/provider/";
        public const string PaymentBaseUrl = "http://payment.dthprovider.example/mobilepreprodpg/";

        #endregion


        #region Payment Type CustModeValues
        /// <summary>
        /// Values for the Custmode key below, one per payment option.
        /// </summary>
        public const string CustModeCitrusValue = "HYBRIDPAYUMOBILE";
        public const string CustModeMobikwikValue = "HYBRIDMOBIKWIKMOBILE";
        public const string CustModePaytmValue = "HYBRIDPAYTMMOBILE";

        public const string CustModeUpiValue = "HYBRIDUPIMOBILE";
        public const string CustModePaytmUPIValue = "HYBRIDPAYTMUPIMOBILE";
        public const string CustModePayUUPIValue = "HYBRIDPAYUUPIMOBILE";

        #endregion

        #region Terms and Conditions
        public const string terms_Conditions_Uri = "https://www.dthprovider.example/terms-and-conditions";
        #endregion

        #region PaymentTypeRespConstants

        /// <summary>
        /// Key names; UPIValue and RNDValue are the fixed values that go with UpiID and rndVal.
        /// </summary>
        public const string custNameVal = "custNameVal";
        public const string custEVal = "custEVal";
        public const string custID = "custID";
        public const string Custmode = "Custmode";
        public const string custrcgVal = "custrcgVal";
        public const string custRMNVal = "custRMNVal";
        public const string custsmcVal = "custsmcVal";

        public const string UpiID = "UpiID";
        public const string UPIValue = "sunte";
        public const string rndVal = "rndVal";
        public const string RNDValue = "xyz";
        #endregion

        #region HD - NCF constants

        /// <summary>
        /// Exact plan names with a space before the digit.
        /// </summary>
        public const string NCFBasePlan = "NCF 1";
        public const string NCFBouquet = "NCF 2";

        public const string MYFTAOrNCF_Alert = "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet";

        #endregion

       
        #region HTTPConstants

        /// <summary>
        /// These are method names, not display text; keep their spelling and case exactly, e.g.
        /// "Hybird".
        /// </summary>
        public const string TransactionHistory = "Get_TransactionHistory_Hybird";
        public const string SunShineStoreAPI = "get_Sunshine_store";
        public const string customerState = "get_customercareInfo";
        public const string customerCareContact = "Get_Customercare_Contact";

        public const string GetErrorList = "OEARefresh_Get_Params";
        public const string SubmitRefresh = "OEARefresh";

        public const string GetComplaintManagementList = "SRCreation_Data_Loading";
        public const string CreateSR = "create_sr";
        public const string Customer_SR_Status = "Customer_SR_Status";

        /// <summary>
        /// Fld_r_id and Auth_User_ID hold the same text but are separate constants; changing one
        /// does not change the other.
        /// </summary>
        public const string Fld_r_id = "33";
        public const string Auth_User_ID = "33";
        public const string Auth_Display_Name = "SAMPLE TRADERS";


        #endregion

        #region WS_APIConstants

        public const string GetLanguagesList = "getlanguage";
        public const string GetProductList = "getproduct";
        public const string GetPackDetailsList = "getPackdetail";
        public const string Getchanneldetail = "Getchanneldetail";
        public const string GetAddOnDetailsList = "getAddondetail";
        public const string GetNetworksList = "getNetworks";

        public const string GetPackageNetworkChannels = "getPackageNetworkChannels";

        public const string GetAlacarteDetailsList = "getAlacartedetail";
        public const string GetUserSubscribedPacks = "GetAllCustPackages";
        //New

        public const string PackDetails = "packdetails";
        public const string GetchennalDetail = "GetchennalDetail";
        /// <summary>
        /// Same value as GetAddOnDetailsList.
        /// </summary>
        public const string GetAddondetail = "getAddondetail";
        public const string NetworkDetail = "NetworkDetail";

        public const string Genre = "genre";        
        public const string Pack_Broadcaster = "pack_Broadcaster";
        public const string Pack_Talvitec = "pack_Talvitec";
        public const string Pack_Alacarte = "pack_Alacarte";
        public const string Pack_Curated = "pack_Curated";

        public const string GetCuratePacksList = "getPackdetailsearch";
        public const string CuratePackResponse = "packsearchdetails";


        public const string GetTalvitecBouquetsList = "getAddondetailsearch";
        public const string GetAlacarteList = "getAlacartedetailsearch";
        //End

        public const string GetBroadcasterBouquestsList = "getPackageNetworkSearchChannels";

        public const string AddonCancellation = "Addon_Cancellation_local";

        public const string GetFTAAlacarte = "Get_FTA_Alacarte";
        public const string InsertFTAAlacarte = "insert_FTA_Alacarte";
        public const string GetchanneldetailmyFTA = "getChanneldetail_myfta";
        public const string GetchanneldetailmyFTANew = "getChanneldetail_myfta_new";

        //WebAPI
        public const string RechargeByAmount = "Get_byAmount";
        public const string PurAddOn = "Get_pur_addon";
        public const string PurchasePacksWallet = "Set_Subscribe_UnSubscribe_Addon";
        public const string Get_byMonth = "Get_byMonth";
        /// <summary>
        /// The "_local" and plain names are two distinct request names.
        /// </summary>
        public const string GetRechargeInit_local = "Get_Recharge_Init_local";
        public const string GetRechargeInit = "Get_Recharge_Init";
        public const string Get_Recommended_Pack = "Get_Recommended_Pack";
        public const string GetRecommendedPackLDR = "Get_Recommended_Pack_LDR";
        public const string Get_Offer_Cashback = "Get_Offer_Cashback";
        public const string LoginDetails = "Get_login_details";
        public const string GetUserPassword = "Get_user_password";
        public const string ChangeRmn = "Get_rmn_change";
        public const string GetChangePassword = "Get_change_pwd";
        public const string GetMobileOtp = "Get_Mobileotp_generate";
        public const string GetOTPVerify = "Get_pwdotp_verify";

        //AppStoreURL

         public const string AppStoreURL = "itms://itunes.apple.com/np/app/dth-app/id0000000000?mt=8";
        /// <summary>
        /// AppStoreURL uses the itms scheme, which opens the store app; iOSSimulatorStoreURL is the
        /// https form of the same page.
        /// </summary>
        public const string PlayStoreURL = "https://play.google.com/store/apps/details?id=com.example.dthapp&hl=en_IN";
        public const string iOSSimulatorStoreURL = "https://apps.apple.com/np/app/dth-app/id0000000000";

        public const string InsertPushTokenKey = "insert_PushNotification";

        #endregion


        #region RatingUrl
        /// <summary>
        /// The rating and update URLs are currently identical for each platform, but they are
        /// separate constants.
        /// </summary>
        public const string Android_Rating = "https://play.google.com/store/apps/details?id=com.example.dthapp&hl=en";
        public const string iOS_Rating = "https://apps.apple.com/in/app/dth-app/id0000000000";


        #endregion

        #region UpdateUrl
        public const string Android_Update = "https://play.google.com/store/apps/details?id=com.example.dthapp&hl=en";
        public const string iOS_Update = "https://apps.apple.com/in/app/dth-app/id0000000000";


        #endregion

        #region SavedCartConstants

        public const string AlacarteAddons = "AlacarteAddons";
        public const string BroadCasterBouquetAddons = "BroadCasterBouquetsAddons";
        public const string TalvitecBouquetAddons = "TalvitecBouquetsAddons";
        public const string InactiveSubscriptionDetails = "Get_Subscription_details_inactive";
        public const string NoRecordFound = "No packs found";

  
        #endregion SavedCartConstants




        #endregion

        #region ChurnControl Pack
        public const string ChurnControlPack = "churn control";

        #endregion

    }
}
