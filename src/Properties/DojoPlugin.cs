/*
 * Reads the plug-in's configuration through ApplicationSettingsBase. Each read-only property looks
 * up the setting keyed by its own name and casts the stored value. When the config file has no
 * entry, the DefaultSettingValue string is converted to the property's type instead. These
 * application-scoped settings have no setters and are not written back at run time. They cover
 * account credentials and environment, amount scaling, currency, a timeout, table and order
 * filtering flags, and merchant and receipt details.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Resto.Front.Api.DojoPaymentPlugin.Properties
{
    internal sealed class DojoPlugin : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized flags this instance as synchronized and returns the same object, so the
        /// cast to DojoPlugin holds and every caller shares one instance.
        /// </summary>
        public static DojoPlugin Default { get; } = (DojoPlugin)Synchronized(new DojoPlugin());

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string AccountName => (string)this[nameof(AccountName)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string Token => (string)this[nameof(Token)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool IsSandbox => (bool)this[nameof(IsSandbox)];

        /// <summary>
        /// Defaults are strings converted to the property's type when first read, so "100" yields
        /// the int 100 here and "10000" below yields 10000.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("100")]
        public int AmountMultiplier => (int)this[nameof(AmountMultiplier)];

        [ApplicationScopedSetting, DefaultSettingValue("GBP")]
        public string Currency => (string)this[nameof(Currency)];

        [ApplicationScopedSetting, DefaultSettingValue("10000")]
        public int PaymentProcessingTimeout => (int)this[nameof(PaymentProcessingTimeout)];

        /// <summary>
        /// The key comes from nameof, so the config entry must be spelled CanUseDafaultPin exactly;
        /// after a rename, an existing entry would go unread and False would apply.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool CanUseDafaultPin => (bool)this[nameof(CanUseDafaultPin)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool FilterTables => (bool)this[nameof(FilterTables)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ShowReserveOrders => (bool)this[nameof(ShowReserveOrders)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string LogoPath => (string)this[nameof(LogoPath)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string MerchantName => (string)this[nameof(MerchantName)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string PhoneNumber => (string)this[nameof(PhoneNumber)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string EmailAddress => (string)this[nameof(EmailAddress)];

        /// <summary>
        /// "&lt;ArrayOfString /&gt;" is the XML form of an empty StringCollection, so with no entry
        /// this returns an empty collection rather than null.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("<ArrayOfString />")]
        public StringCollection AddressLines => (StringCollection)this[nameof(AddressLines)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string Postcode => (string)this[nameof(Postcode)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ReceiptHeaderLineText => (string)this[nameof(ReceiptHeaderLineText)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ReceiptFooterLineText => (string)this[nameof(ReceiptFooterLineText)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ReceiptUrlLineText => (string)this[nameof(ReceiptUrlLineText)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ReceiptUrl => (string)this[nameof(ReceiptUrl)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ReceiptUrlDescription => (string)this[nameof(ReceiptUrlDescription)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ReceiptUrlShowQR => (bool)this[nameof(ReceiptUrlShowQR)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ReceiptUrlShowURL => (bool)this[nameof(ReceiptUrlShowURL)];
    }
}
