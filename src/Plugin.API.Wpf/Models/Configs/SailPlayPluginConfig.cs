/*
 * Settings tree of the plugin, stored as JSON by the configuration service and read by the view
 * models and the PurchaseClient factory. Nested objects start filled, so a fresh config has an
 * account and a rule, while the lists start null.
 */
using System.Collections.Generic;

namespace Plugin.App.Models.Configs
{
    /// <summary>
    /// Конфигурация плагина SailPlay
    /// </summary>
    public class SailPlayPluginConfig
    {
        /// <summary>
        /// The container builds PurchaseClient from this account alone. A saved file can still hold
        /// null here.
        /// </summary>
        public SailPlayAccount FirstSailPlayAccount { get; set; } = new SailPlayAccount();
        public OrderHandlingRule OrderHandlingRule { get; set; } = new OrderHandlingRule();
        public List<string> TagList { get; set; }
        public string RangeCountCharCardNumber { get; set; } = "";
        public string SelfCheckinQrTemplate { get; set; }
        public bool IsBonusesUse { get; set; }
        public bool PrintAdditionalInformation { get; set; }
        public bool AutoShowLoyalty { get; set; }
        public bool RegistrationEnabled { get; set; }
        public bool SkipActionChoice { get; set; }
        public bool DarkMode { get; set; }
        public bool IsAcceptManualCheckIn { get; set; }
        public bool SendNomenclatureById { get; set; }
        public bool HideLoyaltyButton { get; set; }
        public bool SelfCheckInEnabled { get; set; }
        public bool PluginDisabled { get; set; }
    }

    public class SailPlayAccount
    {
        public string Server { get; set; }
        public string PinCode { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    public class OrderHandlingRule
    {
        public bool SendingHallOrders { get; set; }
        public bool SendingDeliveryOrders { get; set; }
        public bool SendingDeliveryWithoutSource { get; set; }
        /// <summary>
        /// Null on a fresh rule. The order dialog shows it joined with commas and saves it split on
        /// commas.
        /// </summary>
        public List<string> SourcesForSendig { get; set; }
    }
}
