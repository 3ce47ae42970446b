/*
 * Builds a localized Excel compliance report in memory and returns it as the bytes of an .xlsx
 * file, using ClosedXML. Generate picks the language, records it in two instance fields, and then
 * calls one Build method per worksheet in a fixed order. Each Build method adds its sheet, applies
 * right-to-left layout when needed, writes a styled header row and then one row per input item,
 * reading labels through the T lookup. Three sheets plus the disclaimer are always written, and
 * the rest appear only when their input list has items. The language fields must be set before any
 * Build method runs, because every label and sheet name depends on them.
 */
using System.Text.Json;
using ClosedXML.Excel;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Reports.Helpers;

namespace LordaVan.Reports.Generators;

/// <summary>
/// Each call to Generate produces a complete workbook. The instance carries the selected language
/// between Generate and the sheet builders, so one call overwrites the language left by the
/// previous call.
/// </summary>
public sealed class ExcelReportGenerator
{
    // ── Embedded translations ──────────────────────────────────────────────────
    private static readonly Dictionary<(string lang, string key), string> Strings = new()
    {
        // Disclaimer
        [("en","disclaimer")] = "LordaVan is NOT affiliated with Oracle Corporation. Results are estimates for internal planning only and should not be considered legal or licensing advice.",
        [("ar","disclaimer")] = "LordaVan غير مرتبط بشركة Oracle. النتائج تقديرات لأغراض التخطيط الداخلي فقط ولا تشكل استشارة قانونية أو ترخيصية.",
        [("de","disclaimer")] = "LordaVan ist NICHT mit der Oracle Corporation verbunden. Ergebnisse sind Schätzungen nur für die interne Planung und stellen keine Rechts- oder Lizenzberatung dar.",
        [("fr","disclaimer")] = "LordaVan n'est PAS affilié à Oracle Corporation. Les résultats sont des estimations à des fins de planification interne uniquement et ne constituent pas un avis juridique.",
        [("ja","disclaimer")] = "LordaVanはOracle Corporationとは一切関係ありません。結果は内部計画目的の推定値であり、法的助言を構成するものではありません。",

        // Sheet names
        [("en","sh_summary")]    = "Executive Summary",     [("ar","sh_summary")]    = "الملخص التنفيذي",
        [("de","sh_summary")]    = "Zusammenfassung",       [("fr","sh_summary")]    = "Résumé exécutif",        [("ja","sh_summary")]    = "エグゼクティブサマリー",
        [("en","sh_db")]         = "Database Compliance",   [("ar","sh_db")]         = "امتثال قواعد البيانات",
        [("de","sh_db")]         = "Datenbank-Compliance",  [("fr","sh_db")]         = "Conformité des BD",      [("ja","sh_db")]         = "データベースコンプライアンス",
        [("en","sh_options")]    = "Option Gaps",           [("ar","sh_options")]    = "فجوات الخيارات",
        [("de","sh_options")]    = "Optionslücken",         [("fr","sh_options")]    = "Écarts d'options",       [("ja","sh_options")]    = "オプションギャップ",
        [("en","sh_entitlements")] = "Entitlements",        [("ar","sh_entitlements")] = "التراخيص المملوكة",
        [("de","sh_entitlements")] = "Lizenzansprüche",     [("fr","sh_entitlements")] = "Droits de licence",   [("ja","sh_entitlements")] = "ライセンス保有",
        [("en","sh_recs")]       = "Recommendations",       [("ar","sh_recs")]       = "التوصيات",
        [("de","sh_recs")]       = "Empfehlungen",          [("fr","sh_recs")]       = "Recommandations",        [("ja","sh_recs")]       = "推奨事項",
        [("en","sh_middleware")] = "Middleware",            [("ar","sh_middleware")] = "الوسيط",
        [("de","sh_middleware")] = "Middleware",            [("fr","sh_middleware")] = "Middleware",             [("ja","sh_middleware")] = "ミドルウェア",
        [("en","sh_java")]       = "Java SE",               [("ar","sh_java")]       = "Java SE",
        [("de","sh_java")]       = "Java SE",               [("fr","sh_java")]       = "Java SE",                [("ja","sh_java")]       = "Java SE",
        [("en","sh_cloud")]      = "Cloud Instances",       [("ar","sh_cloud")]      = "النسخ السحابية",
        [("de","sh_cloud")]      = "Cloud-Instanzen",       [("fr","sh_cloud")]      = "Instances Cloud",        [("ja","sh_cloud")]      = "クラウドインスタンス",
        [("en","sh_trend")]      = "Trend Data",            [("ar","sh_trend")]      = "بيانات الاتجاه",
        [("de","sh_trend")]      = "Trenddaten",            [("fr","sh_trend")]      = "Données de tendance",    [("ja","sh_trend")]      = "トレンドデータ",
        [("en","sh_servers")]    = "Servers",               [("ar","sh_servers")]    = "الخوادم",
        [("de","sh_servers")]    = "Server",                [("fr","sh_servers")]    = "Serveurs",               [("ja","sh_servers")]    = "サーバー",
        [("en","sh_whatif")]     = "What-If Scenarios",     [("ar","sh_whatif")]     = "سيناريوهات ماذا لو",
        [("de","sh_whatif")]     = "Was-wäre-wenn",         [("fr","sh_whatif")]     = "Scénarios",              [("ja","sh_whatif")]     = "What-If",
        [("en","sh_alerts")]     = "Alerts",                [("ar","sh_alerts")]     = "التنبيهات",
        [("de","sh_alerts")]     = "Warnungen",             [("fr","sh_alerts")]     = "Alertes",                [("ja","sh_alerts")]     = "アラート",
        [("en","sh_scans")]      = "Scan History",          [("ar","sh_scans")]      = "سجل الفحوصات",
        [("de","sh_scans")]      = "Scan-Verlauf",          [("fr","sh_scans")]      = "Historique scans",       [("ja","sh_scans")]      = "スキャン履歴",
        [("en","sh_auditlog")]   = "Audit Log",            [("ar","sh_auditlog")]   = "سجل المراجعة",
        [("de","sh_auditlog")]   = "Prüfprotokoll",        [("fr","sh_auditlog")]   = "Journal d'audit",        [("ja","sh_auditlog")]   = "監査ログ",
        [("en","sh_disclaimer")] = "⚠️ Disclaimer",        [("ar","sh_disclaimer")] = "⚠️ إخلاء مسؤولية",
        [("de","sh_disclaimer")] = "⚠️ Haftungsausschluss",[("fr","sh_disclaimer")] = "⚠️ Avertissement",        [("ja","sh_disclaimer")] = "⚠️ 免責事項",

        // Generic headers
        [("en","report_title")]  = "LordaVan Compliance Report",     [("ar","report_title")]  = "تقرير امتثال LordaVan",
        [("de","report_title")]  = "LordaVan Compliance-Bericht",    [("fr","report_title")]  = "Rapport de conformité LordaVan", [("ja","report_title")]  = "LordaVanコンプライアンスレポート",
        [("en","organization")]  = "Organization:",           [("ar","organization")]  = "المنظمة:",
        [("de","organization")]  = "Organisation:",           [("fr","organization")]  = "Organisation :",        [("ja","organization")]  = "組織:",
        [("en","generated")]     = "Generated:",              [("ar","generated")]     = "تاريخ الإنشاء:",
        [("de","generated")]     = "Erstellt:",                [("fr","generated")]     = "Généré le :",              [("ja","generated")]     = "生成日:",
        [("en","metric")]        = "Metric",                  [("ar","metric")]        = "المقياس",
        [("de","metric")]        = "Metrik",                   [("fr","metric")]        = "Métrique",                [("ja","metric")]        = "メトリック",
        [("en","value")]         = "Value",                   [("ar","value")]         = "القيمة",
        [("de","value")]         = "Wert",                     [("fr","value")]         = "Valeur",                  [("ja","value")]         = "値",
        [("en","total_servers")]   = "Total Servers",   [("ar","total_servers")]   = "إجمالي الخوادم",
        [("de","total_servers")]   = "Gesamt Server",    [("fr","total_servers")]   = "Total serveurs",    [("ja","total_servers")]   = "サーバー合計",
        [("en","total_databases")] = "Total Databases", [("ar","total_databases")] = "إجمالي قواعد البيانات",
        [("de","total_databases")] = "Gesamt Datenbanken",[("fr","total_databases")]= "Total bases de données",[("ja","total_databases")]= "データベース合計",
        [("en","compliant")]       = "Compliant",       [("ar","compliant")]       = "ممتثل",
        [("de","compliant")]       = "Konform",          [("fr","compliant")]       = "Conforme",        [("ja","compliant")]       = "準拠",
        [("en","non_compliant")]   = "Non-Compliant",   [("ar","non_compliant")]   = "غير ممتثل",
        [("de","non_compliant")]   = "Nicht konform",    [("fr","non_compliant")]   = "Non conforme",    [("ja","non_compliant")]   = "非準拠",
        [("en","total_exposure")]  = "Total Exposure",  [("ar","total_exposure")]  = "إجمالي التعرض",
        [("de","total_exposure")]  = "Gesamtrisiko",     [("fr","total_exposure")]  = "Exposition totale",[("ja","total_exposure")]  = "総リスク額",
        [("en","avg_compliance")]  = "Avg Compliance %",[("ar","avg_compliance")]  = "متوسط % الامتثال",
        [("de","avg_compliance")]  = "Ø Konformität %",  [("fr","avg_compliance")]  = "Moy. conformité %",[("ja","avg_compliance")]  = "平均コンプライアンス %",
        [("en","critical_risk")]   = "Critical Risk",   [("ar","critical_risk")]   = "مخاطر حرجة",
        [("de","critical_risk")]   = "Kritisches Risiko", [("fr","critical_risk")]   = "Risque critique",  [("ja","critical_risk")]   = "クリティカルリスク",
        [("en","vmware_risk")]     = "VMware Risk",     [("ar","vmware_risk")]     = "مخاطر VMware",
        [("de","vmware_risk")]     = "VMware-Risiko",   [("fr","vmware_risk")]     = "Risque VMware",   [("ja","vmware_risk")]     = "VMwareリスク",
        [("en","database")]        = "Database",        [("ar","database")]        = "قاعدة البيانات",
        [("de","database")]        = "Datenbank",        [("fr","database")]        = "Base de données", [("ja","database")]        = "データベース",
        [("en","host")]            = "Host",             [("ar","host")]            = "الخادم",
        [("de","host")]            = "Host",             [("fr","host")]            = "Hôte",            [("ja","host")]            = "ホスト",
        [("en","edition")]         = "Edition",         [("ar","edition")]         = "الإصدار",
        [("de","edition")]         = "Edition",          [("fr","edition")]         = "Édition",          [("ja","edition")]         = "エディション",
        [("en","phys_cores")]      = "Phys Cores",      [("ar","phys_cores")]      = "أنوية فعلية",
        [("de","phys_cores")]      = "Phys. Kerne",      [("fr","phys_cores")]      = "Cœurs phys.",      [("ja","phys_cores")]      = "物理コア",
        [("en","eff_cores")]       = "Effective Cores",  [("ar","eff_cores")]       = "أنوية فعّالة",
        [("de","eff_cores")]       = "Effektive Kerne",  [("fr","eff_cores")]       = "Cœurs effectifs", [("ja","eff_cores")]       = "有効コア",
        [("en","core_factor")]     = "Core Factor",      [("ar","core_factor")]     = "معامل النواة",
        [("de","core_factor")]     = "Kernfaktor",       [("fr","core_factor")]     = "Facteur cœur",     [("ja","core_factor")]     = "コアファクター",
        [("en","proc_req")]        = "Proc Required",   [("ar","proc_req")]        = "المعالجات المطلوبة",
        [("de","proc_req")]        = "Proz. benötigt",   [("fr","proc_req")]        = "Proc. requis",    [("ja","proc_req")]        = "必要プロセッサ",
        [("en","proc_own")]        = "Proc Owned",       [("ar","proc_own")]        = "المعالجات المملوكة",
        [("de","proc_own")]        = "Proz. besessen",   [("fr","proc_own")]        = "Proc. possédés",   [("ja","proc_own")]        = "所有プロセッサ",
        [("en","proc_gap")]        = "Proc Gap",         [("ar","proc_gap")]        = "فجوة المعالجات",
        [("de","proc_gap")]        = "Proz. Lücke",      [("fr","proc_gap")]        = "Écart proc.",     [("ja","proc_gap")]        = "プロセッサ不足",
        [("en","compliance_pct")]  = "Compliance %",    [("ar","compliance_pct")]  = "% الامتثال",
        [("de","compliance_pct")]  = "Konformität %",   [("fr","compliance_pct")]  = "Conformité %",    [("ja","compliance_pct")]  = "コンプライアンス %",
        [("en","exposure_usd")]    = "Total Exposure ($)",[("ar","exposure_usd")]  = "التعرض الكلي ($)",
        [("de","exposure_usd")]    = "Gesamtrisiko ($)",  [("fr","exposure_usd")]  = "Exposition totale ($)", [("ja","exposure_usd")]  = "総リスク額 ($)",
        [("en","risk_level")]      = "Risk Level",        [("ar","risk_level")]      = "مستوى المخاطر",
        [("de","risk_level")]      = "Risikostufe",        [("fr","risk_level")]      = "Niveau de risque",  [("ja","risk_level")]      = "リスクレベル",
        [("en","vmware")]          = "VMware",           [("ar","vmware")]          = "VMware",
        [("de","vmware")]          = "VMware",            [("fr","vmware")]          = "VMware",            [("ja","vmware")]          = "VMware",
        [("en","yes_warn")]        = "⚠️ YES",           [("ar","yes_warn")]        = "⚠️ نعم",
        [("de","yes_warn")]        = "⚠️ JA",             [("fr","yes_warn")]        = "⚠️ OUI",             [("ja","yes_warn")]        = "⚠️ はい",
        [("en","no")]              = "No",                [("ar","no")]              = "لا",
        [("de","no")]              = "Nein",              [("fr","no")]              = "Non",               [("ja","no")]              = "いいえ",
        [("en","yes")]             = "Yes",              [("ar","yes")]             = "نعم",
        [("de","yes")]             = "Ja",                [("fr","yes")]             = "Oui",               [("ja","yes")]             = "はい",

        // Option gaps
        [("en","option_name")]     = "Option Name",     [("ar","option_name")]     = "اسم الخيار",
        [("de","option_name")]     = "Optionsname",      [("fr","option_name")]     = "Nom de l'option",  [("ja","option_name")]     = "オプション名",
        [("en","trigger_feature")] = "Trigger Feature",  [("ar","trigger_feature")] = "الميزة المُفعّلة",
        [("de","trigger_feature")] = "Auslösende Funktion",[("fr","trigger_feature")]= "Fonctionnalité déclencheur",[("ja","trigger_feature")]= "トリガー機能",
        [("en","price_proc")]      = "Price/Processor", [("ar","price_proc")]      = "السعر/المعالج",
        [("de","price_proc")]      = "Preis/Prozessor",  [("fr","price_proc")]      = "Prix/Processeur",  [("ja","price_proc")]      = "単価/プロセッサ",
        [("en","processors")]      = "Processors",       [("ar","processors")]      = "المعالجات",
        [("de","processors")]      = "Prozessoren",       [("fr","processors")]      = "Processeurs",       [("ja","processors")]      = "プロセッサ",
        [("en","exposure")]        = "Exposure ($)",    [("ar","exposure")]        = "التعرض ($)",
        [("de","exposure")]        = "Risiko ($)",       [("fr","exposure")]        = "Exposition ($)",    [("ja","exposure")]        = "リスク額 ($)",

        // Entitlements
        [("en","product")]        = "Product",      [("ar","product")]        = "المنتج",
        [("de","product")]        = "Produkt",      [("fr","product")]        = "Produit",       [("ja","product")]        = "製品",
        [("en","quantity")]       = "Quantity",     [("ar","quantity")]       = "الكمية",
        [("de","quantity")]       = "Anzahl",       [("fr","quantity")]       = "Quantité",      [("ja","quantity")]       = "数量",
        [("en","contract")]       = "Contract #",   [("ar","contract")]       = "رقم العقد",
        [("de","contract")]       = "Vertrag Nr.",   [("fr","contract")]       = "Contrat N°",   [("ja","contract")]       = "契約番号",
        [("en","support_expiry")] = "Support Expiry",[("ar","support_expiry")]= "انتهاء الدعم",
        [("de","support_expiry")] = "Support-Ablauf",[("fr","support_expiry")]="Expiration support",[("ja","support_expiry")]="サポート期限",
        [("en","unit_price")]     = "Unit Price ($)", [("ar","unit_price")]   = "سعر الوحدة ($)",
        [("de","unit_price")]     = "Einzelpreis ($)",[("fr","unit_price")]   = "Prix unitaire ($)",[("ja","unit_price")]  = "単価 ($)",
        [("en","annual_cost")]    = "Annual Cost ($)",[("ar","annual_cost")]  = "التكلفة السنوية ($)",
        [("de","annual_cost")]    = "Jahreskosten ($)",[("fr","annual_cost")] = "Coût annuel ($)", [("ja","annual_cost")] = "年間コスト ($)",

        // Recommendations
        [("en","opt_recs")]       = "Optimization Recommendations",
        [("ar","opt_recs")]       = "توصيات التحسين",
        [("de","opt_recs")]       = "Optimierungsempfehlungen",
        [("fr","opt_recs")]       = "Recommandations d'optimisation",
        [("ja","opt_recs")]       = "最適化推奨事項",
        [("en","total_savings")]  = "Total Potential Savings:",
        [("ar","total_savings")]  = "إجمالي الوفورات المحتملة:",
        [("de","total_savings")]  = "Gesamte mögliche Einsparungen:",
        [("fr","total_savings")]  = "Total des économies potentielles :",
        [("ja","total_savings")]  = "削減可能額合計:",
        [("en","per_year")]       = "/year",        [("ar","per_year")]       = "/سنة",
        [("de","per_year")]       = "/Jahr",         [("fr","per_year")]       = "/an",          [("ja","per_year")]       = "/年",
        [("en","title")]          = "Title",         [("ar","title")]          = "العنوان",
        [("de","title")]          = "Titel",          [("fr","title")]          = "Titre",         [("ja","title")]          = "タイトル",
        [("en","description")]    = "Description",   [("ar","description")]    = "الوصف",
        [("de","description")]    = "Beschreibung",  [("fr","description")]    = "Description",   [("ja","description")]    = "説明",
        [("en","type")]           = "Type",          [("ar","type")]           = "النوع",
        [("de","type")]           = "Typ",           [("fr","type")]           = "Type",          [("ja","type")]           = "タイプ",
        [("en","savings_yr")]     = "Savings/yr ($)",[("ar","savings_yr")]    = "التوفير/سنة ($)",
        [("de","savings_yr")]     = "Einsparung/J. ($)",[("fr","savings_yr")] = "Économie/an ($)",[("ja","savings_yr")]  = "削減額/年 ($)",
        [("en","effort_days")]    = "Effort (days)", [("ar","effort_days")]   = "الجهد (أيام)",
        [("de","effort_days")]    = "Aufwand (Tage)",[("fr","effort_days")]   = "Effort (jours)",[("ja","effort_days")]   = "工数 (日)",
        [("en","downtime")]       = "Downtime?",     [("ar","downtime")]      = "توقف؟",
        [("de","downtime")]       = "Ausfallzeit?",  [("fr","downtime")]      = "Interruption ?",[("ja","downtime")]      = "停止時間？",
        [("en","priority")]       = "Priority",      [("ar","priority")]      = "الأولوية",
        [("de","priority")]       = "Priorität",     [("fr","priority")]      = "Priorité",      [("ja","priority")]      = "優先度",
        [("en","status")]         = "Status",        [("ar","status")]        = "الحالة",
        [("de","status")]         = "Status",        [("fr","status")]        = "Statut",        [("ja","status")]        = "ステータス",
        [("en","st_implemented")] = "Implemented",  [("ar","st_implemented")] = "مُنفّذ",
        [("de","st_implemented")] = "Umgesetzt",     [("fr","st_implemented")]= "Implémenté",  [("ja","st_implemented")]= "実施済み",
        [("en","st_accepted")]    = "Accepted",      [("ar","st_accepted")]   = "مقبول",
        [("de","st_accepted")]    = "Akzeptiert",    [("fr","st_accepted")]   = "Accepté",      [("ja","st_accepted")]   = "承認済み",
        [("en","st_dismissed")]   = "Dismissed",    [("ar","st_dismissed")]   = "مرفوض",
        [("de","st_dismissed")]   = "Abgelehnt",     [("fr","st_dismissed")]   = "Rejeté",       [("ja","st_dismissed")]   = "却下",
        [("en","st_pending")]     = "Pending",       [("ar","st_pending")]     = "قيد الانتظار",
        [("de","st_pending")]     = "Ausstehend",     [("fr","st_pending")]     = "En attente",    [("ja","st_pending")]     = "保留中",
        [("en","st_completed")]   = "Completed",    [("ar","st_completed")]   = "مكتمل",
        [("de","st_completed")]   = "Abgeschlossen",  [("fr","st_completed")]   = "Terminé",      [("ja","st_completed")]   = "完了",

        // Middleware
        [("en","mw_running")]  = "Running",   [("ar","mw_running")]  = "يعمل",
        [("de","mw_running")]  = "Aktiv",      [("fr","mw_running")]  = "En cours",  [("ja","mw_running")]  = "稼働中",
        [("en","mw_stopped")]  = "Stopped",    [("ar","mw_stopped")]  = "متوقف",
        [("de","mw_stopped")]  = "Gestoppt",   [("fr","mw_stopped")]  = "Arrêté",     [("ja","mw_stopped")]  = "停止",
        [("en","version")]      = "Version",   [("ar","version")]      = "الإصدار",
        [("de","version")]      = "Version",    [("fr","version")]      = "Version",    [("ja","version")]      = "バージョン",
        [("en","port")]         = "Port",      [("ar","port")]         = "المنفذ",
        [("de","port")]         = "Port",       [("fr","port")]         = "Port",       [("ja","port")]         = "ポート",
        [("en","proc_required")]= "Processors Required",[("ar","proc_required")]= "المعالجات المطلوبة",
        [("de","proc_required")]= "Benötigte Prozessoren",[("fr","proc_required")]= "Processeurs requis",[("ja","proc_required")]= "必要プロセッサ数",
        [("en","total")]        = "TOTAL:",    [("ar","total")]        = "الإجمالي:",
        [("de","total")]        = "GESAMT:",    [("fr","total")]        = "TOTAL :",    [("ja","total")]        = "合計:",

        // Java
        [("en","java_version")]  = "Java Version",    [("ar","java_version")] = "إصدار Java",
        [("de","java_version")]  = "Java-Version",     [("fr","java_version")] = "Version Java",   [("ja","java_version")] = "Javaバージョン",
        [("en","vendor")]        = "Vendor",         [("ar","vendor")]       = "المورّد",
        [("de","vendor")]        = "Anbieter",        [("fr","vendor")]       = "Fournisseur",       [("ja","vendor")]       = "ベンダー",
        [("en","distribution")]  = "Distribution",   [("ar","distribution")] = "التوزيع",
        [("de","distribution")]  = "Distribution",    [("fr","distribution")] = "Distribution",      [("ja","distribution")] = "ディストリビューション",
        [("en","oracle_java")]   = "Oracle Java?",    [("ar","oracle_java")] = "أوراكل جافا؟",
        [("de","oracle_java")]   = "Oracle Java?",     [("fr","oracle_java")] = "Oracle Java ?",       [("ja","oracle_java")] = "Oracle Java？",
        [("en","license_req")]   = "License Required?",[("ar","license_req")]  = "ترخيص مطلوب؟",
        [("de","license_req")]   = "Lizenz erforderlich?",[("fr","license_req")]= "Licence requise ?",[("ja","license_req")]  = "ライセンス必要？",
        [("en","est_annual_cost")]= "Est. Annual Cost ($)",[("ar","est_annual_cost")]= "التكلفة السنوية المقدرة ($)",
        [("de","est_annual_cost")]= "Geschätzte Jahreskosten ($)",[("fr","est_annual_cost")]= "Coût annuel estimé ($)",[("ja","est_annual_cost")]= "推定年間コスト ($)",
        [("en","remediation")]   = "Remediation",     [("ar","remediation")] = "المعالجة",
        [("de","remediation")]   = "Maßnahme",        [("fr","remediation")] = "Remédiation",        [("ja","remediation")] = "対応策",
        [("en","java_active")]   = "Active",          [("ar","java_active")] = "نشط",
        [("de","java_active")]   = "Aktiv",           [("fr","java_active")] = "Actif",              [("ja","java_active")] = "アクティブ",
        [("en","java_free")]     = "Free",             [("ar","java_free")]   = "مجاني",
        [("de","java_free")]     = "Kostenlos",        [("fr","java_free")]   = "Gratuit",            [("ja","java_free")]   = "無料",
        [("en","java_remed")]    = "Consider switching to OpenJDK/Temurin/Corretto",
        [("ar","java_remed")]    = "فكّر بالانتقال إلى OpenJDK/Temurin/Corretto",
        [("de","java_remed")]    = "Umstieg auf OpenJDK/Temurin/Corretto erwägen",
        [("fr","java_remed")]    = "Envisager le passage à OpenJDK/Temurin/Corretto",
        [("ja","java_remed")]    = "OpenJDK/Temurin/Correttoへの切替を検討",

        // Cloud
        [("en","instance")]      = "Instance",       [("ar","instance")]      = "النسخة",
        [("de","instance")]      = "Instanz",         [("fr","instance")]      = "Instance",       [("ja","instance")]      = "インスタンス",
        [("en","provider")]      = "Provider",        [("ar","provider")]      = "المزود",
        [("de","provider")]      = "Anbieter",        [("fr","provider")]      = "Fournisseur",     [("ja","provider")]      = "プロバイダ",
        [("en","region")]        = "Region",          [("ar","region")]        = "المنطقة",
        [("de","region")]        = "Region",          [("fr","region")]        = "Région",          [("ja","region")]        = "リージョン",
        [("en","instance_type")] = "Instance Type",   [("ar","instance_type")] = "نوع النسخة",
        [("de","instance_type")] = "Instanztyp",       [("fr","instance_type")] = "Type d'instance", [("ja","instance_type")] = "インスタンスタイプ",
        [("en","vcpus")]         = "vCPUs",           [("ar","vcpus")]         = "vCPUs",
        [("de","vcpus")]         = "vCPUs",            [("fr","vcpus")]         = "vCPUs",          [("ja","vcpus")]         = "vCPUs",
        [("en","license_model")] = "License Model",   [("ar","license_model")] = "نموذج الترخيص",
        [("de","license_model")] = "Lizenzmodell",      [("fr","license_model")] = "Modèle de licence",[("ja","license_model")]= "ライセンスモデル",
        [("en","monthly_cost")]  = "Monthly Cost ($)", [("ar","monthly_cost")]  = "التكلفة الشهرية ($)",
        [("de","monthly_cost")]  = "Monatliche Kosten ($)",[("fr","monthly_cost")]= "Coût mensuel ($)",[("ja","monthly_cost")]= "月額コスト ($)",
        [("en","byol_savings")]  = "BYOL Savings ($/yr)",[("ar","byol_savings")]= "وفورات BYOL ($/سنة)",
        [("de","byol_savings")]  = "BYOL-Einsparungen ($/J.)",[("fr","byol_savings")]= "Économies BYOL ($/an)",[("ja","byol_savings")]= "BYOL削減額 ($/年)",
        [("en","totals")]        = "TOTALS:",         [("ar","totals")]        = "المجاميع:",
        [("de","totals")]        = "GESAMT:",          [("fr","totals")]        = "TOTAUX :",       [("ja","totals")]        = "合計:",

        // Trend
        [("en","date")]         = "Date",           [("ar","date")]         = "التاريخ",
        [("de","date")]         = "Datum",           [("fr","date")]         = "Date",         [("ja","date")]         = "日付",
        [("en","servers")]      = "Servers",        [("ar","servers")]      = "الخوادم",
        [("de","servers")]      = "Server",          [("fr","servers")]      = "Serveurs",      [("ja","servers")]      = "サーバー",
        [("en","databases")]    = "Databases",      [("ar","databases")]    = "ق. البيانات",
        [("de","databases")]    = "Datenbanken",     [("fr","databases")]    = "BD",           [("ja","databases")]    = "DB",
        [("en","db_exposure")]  = "DB Exposure ($)", [("ar","db_exposure")] = "تعرض ق.ب ($)",
        [("de","db_exposure")]  = "DB-Risiko ($)",    [("fr","db_exposure")] = "Exposition BD ($)",[("ja","db_exposure")]= "DBリスク ($)",
        [("en","opt_exposure")] = "Option Exposure ($)",[("ar","opt_exposure")]= "تعرض الخيارات ($)",
        [("de","opt_exposure")] = "Options-Risiko ($)",  [("fr","opt_exposure")]= "Exposition options ($)",[("ja","opt_exposure")]= "オプションリスク ($)",
        [("en","highest_risk")] = "Highest Risk",   [("ar","highest_risk")] = "أعلى مخاطر",
        [("de","highest_risk")] = "Höchstes Risiko", [("fr","highest_risk")] = "Risque maximal", [("ja","highest_risk")] = "最高リスク",
        [("en","critical")]     = "Critical",       [("ar","critical")]     = "حرج",
        [("de","critical")]     = "Kritisch",        [("fr","critical")]     = "Critique",      [("ja","critical")]     = "クリティカル",
        [("en","high")]         = "High",           [("ar","high")]         = "عالي",
        [("de","high")]         = "Hoch",            [("fr","high")]         = "Élevé",         [("ja","high")]         = "高",
        [("en","medium")]       = "Medium",         [("ar","medium")]       = "متوسط",
        [("de","medium")]       = "Mittel",          [("fr","medium")]       = "Moyen",         [("ja","medium")]       = "中",
        [("en","low")]          = "Low",            [("ar","low")]          = "منخفض",
        [("de","low")]          = "Niedrig",         [("fr","low")]          = "Faible",        [("ja","low")]          = "低",
        [("en","delta_exposure")]= "Δ Exposure ($)", [("ar","delta_exposure")]="Δ التعرض ($)",
        [("de","delta_exposure")]= "Δ Risiko ($)",    [("fr","delta_exposure")]="Δ Exposition ($)",[("ja","delta_exposure")]="Δ リスク額 ($)",
        [("en","delta_compliance")]= "Δ Compliance",  [("ar","delta_compliance")]="Δ الامتثال",
        [("de","delta_compliance")]= "Δ Konformität", [("fr","delta_compliance")]="Δ Conformité",[("ja","delta_compliance")]="Δ コンプライアンス",

        // Servers
        [("en","hostname")]  = "Hostname",   [("ar","hostname")]      = "اسم الخادم",
        [("de","hostname")]  = "Hostname",    [("fr","hostname")]      = "Nom d'hôte",    [("ja","hostname")]      = "ホスト名",
        [("en","os")]        = "OS",         [("ar","os")]            = "نظام التشغيل",
        [("de","os")]        = "Betriebssystem",[("fr","os")]         = "Système",       [("ja","os")]            = "OS",
        [("en","sockets")]   = "Sockets",    [("ar","sockets")]      = "المقابس",
        [("de","sockets")]   = "Sockel",      [("fr","sockets")]       = "Sockets",       [("ja","sockets")]       = "ソケット",
        [("en","virtualized")]= "Virtualized",[("ar","virtualized")]= "افتراضي",
        [("de","virtualized")]= "Virtualisiert",[("fr","virtualized")]= "Virtualisé",   [("ja","virtualized")]= "仮想化",
        [("en","virt_tech")] = "Virt. Technology",[("ar","virt_tech")]= "تقنية الافتراضية",
        [("de","virt_tech")] = "Virt.-Technologie",[("fr","virt_tech")]= "Technologie virt.",[("ja","virt_tech")]= "仮想化技術",

        // What-If
        [("en","scenario")]       = "Scenario",    [("ar","scenario")]       = "السيناريو",
        [("de","scenario")]       = "Szenario",     [("fr","scenario")]       = "Scénario",     [("ja","scenario")]       = "シナリオ",
        [("en","current_exp")]    = "Current Exposure ($)",[("ar","current_exp")]= "التعرض الحالي ($)",
        [("de","current_exp")]    = "Aktuelles Risiko ($)",[("fr","current_exp")]= "Exposition actuelle ($)",[("ja","current_exp")]= "現在のリスク額 ($)",
        [("en","projected_exp")]  = "Projected Exposure ($)",[("ar","projected_exp")]= "التعرض المتوقع ($)",
        [("de","projected_exp")]  = "Projiziertes Risiko ($)",[("fr","projected_exp")]= "Exposition projetée ($)",[("ja","projected_exp")]= "予測リスク額 ($)",
        [("en","wi_savings")]     = "Savings ($)",  [("ar","wi_savings")]    = "الوفورات ($)",
        [("de","wi_savings")]     = "Einsparungen ($)",[("fr","wi_savings")] = "Économies ($)", [("ja","wi_savings")]     = "削減額 ($)",
        [("en","current_compl")]  = "Current Compliance %",[("ar","current_compl")]= "الامتثال الحالي %",
        [("de","current_compl")]  = "Aktuelle Konformität %",[("fr","current_compl")]= "Conformité actuelle %",[("ja","current_compl")]= "現在のコンプライアンス %",
        [("en","projected_compl")]= "Projected Compliance %",[("ar","projected_compl")]= "الامتثال المتوقع %",
        [("de","projected_compl")]= "Projizierte Konformität %",[("fr","projected_compl")]= "Conformité projetée %",[("ja","projected_compl")]= "予測コンプライアンス %",
        [("en","wi_status")]      = "Calculated?",  [("ar","wi_status")]     = "محسوب؟",
        [("de","wi_status")]      = "Berechnet?",    [("fr","wi_status")]     = "Calculé ?",     [("ja","wi_status")]      = "計算済み？",
        [("en","created_by")]     = "Created By",   [("ar","created_by")]    = "أنشأه",
        [("de","created_by")]     = "Erstellt von",  [("fr","created_by")]    = "Créé par",      [("ja","created_by")]     = "作成者",

        // Alerts
        [("en","severity")]      = "Severity",      [("ar","severity")]      = "الخطورة",
        [("de","severity")]      = "Schweregrad",    [("fr","severity")]      = "Sévérité",       [("ja","severity")]      = "重大度",
        [("en","alert_title")]   = "Title",          [("ar","alert_title")]   = "العنوان",
        [("de","alert_title")]   = "Titel",           [("fr","alert_title")]   = "Titre",          [("ja","alert_title")]   = "タイトル",
        [("en","message")]       = "Message",        [("ar","message")]       = "الرسالة",
        [("de","message")]       = "Nachricht",      [("fr","message")]       = "Message",        [("ja","message")]       = "メッセージ",
        [("en","alert_read")]    = "Read?",          [("ar","alert_read")]    = "مقروء؟",
        [("de","alert_read")]    = "Gelesen?",       [("fr","alert_read")]    = "Lu ?",           [("ja","alert_read")]    = "既読？",
        [("en","alert_dismissed")]= "Dismissed?",   [("ar","alert_dismissed")]= "مرفوض؟",
        [("de","alert_dismissed")]= "Verworfen?",    [("fr","alert_dismissed")]= "Rejeté ?",   [("ja","alert_dismissed")]= "却下？",

        // Scan History
        [("en","scan_date")]   = "Scan Date",    [("ar","scan_date")]   = "تاريخ الفحص",
        [("de","scan_date")]   = "Scan-Datum",    [("fr","scan_date")]   = "Date du scan",[("ja","scan_date")]   = "スキャン日",
        [("en","duration")]    = "Duration",     [("ar","duration")]    = "المدة",
        [("de","duration")]    = "Dauer",         [("fr","duration")]    = "Durée",        [("ja","duration")]    = "期間",
        [("en","hash")]        = "Hash",          [("ar","hash")]        = "بصمة",
        [("de","hash")]        = "Hash",          [("fr","hash")]        = "Hash",         [("ja","hash")]        = "ハッシュ",

        // Audit Log
        [("en","time")]        = "Time",          [("ar","time")]        = "الوقت",
        [("de","time")]        = "Zeit",          [("fr","time")]        = "Heure",        [("ja","time")]        = "時刻",
        [("en","action")]      = "Action",        [("ar","action")]      = "الإجراء",
        [("de","action")]      = "Aktion",        [("fr","action")]      = "Action",       [("ja","action")]      = "アクション",
        [("en","actor")]       = "Actor",         [("ar","actor")]       = "المنفذ",
        [("de","actor")]       = "Akteur",        [("fr","actor")]       = "Acteur",       [("ja","actor")]       = "実行者",

        // Disclaimer sheet
        [("en","disc_title")]    = "IMPORTANT LEGAL DISCLAIMER",
        [("ar","disc_title")]    = "إخلاء مسؤولية قانوني مهم",
        [("de","disc_title")]    = "WICHTIGER RECHTLICHER HAFTUNGSAUSSCHLUSS",
        [("fr","disc_title")]    = "AVERTISSEMENT JURIDIQUE IMPORTANT",
        [("ja","disc_title")]    = "重要な法的免責事項",
        [("en","disc_internal")] = "This report was generated for internal use by:",
        [("ar","disc_internal")] = "هذا التقرير مُعدّ للاستخدام الداخلي من قبل:",
        [("de","disc_internal")] = "Dieser Bericht wurde erstellt für den internen Gebrauch von:",
        [("fr","disc_internal")] = "Ce rapport a été généré pour l'usage interne de :",
        [("ja","disc_internal")] = "このレポートは以下の組織の内部使用目的で生成されました:",
        [("en","disc_consult")]  = "For accurate Oracle licensing, consult Oracle's License Management Services (LMS) or a certified Oracle licensing specialist.",
        [("ar","disc_consult")]  = "للحصول على ترخيص Oracle دقيق، استشر خدمات إدارة تراخيص Oracle (LMS) أو متخصص ترخيص Oracle معتمد.",
        [("de","disc_consult")]  = "Für eine genaue Oracle-Lizenzierung wenden Sie sich an die Oracle License Management Services (LMS) oder einen zertifizierten Oracle-Lizenzierungsspezialisten.",
        [("fr","disc_consult")]  = "Pour un licenciement Oracle précis, consultez les services de gestion des licences Oracle (LMS) ou un spécialiste certifié des licences Oracle.",
        [("ja","disc_consult")]  = "正確なOracleライセンスについては、OracleのLicense Management Services（LMS）または認定Oracleライセンス専門家にご相談ください。",
    };

    /// <summary>
    /// Language code used by every T lookup. Generate resets it from its lang argument on each
    /// call, and it is always one of the five codes that have entries in Strings.
    /// </summary>
    private string _lang = "en";
    /// <summary>
    /// True only when the selected language is Arabic. ApplyRtl reads it so that each new sheet is
    /// mirrored right-to-left.
    /// </summary>
    private bool _isRtl;

    /// <summary>
    /// Looks up a label in three steps: the selected language, then English, then the key itself.
    /// For example, with _lang "ar" the key "sh_summary" returns the Arabic sheet name. A key that
    /// exists only in English returns the English text, and a key that is missing in every language
    /// appears in the cell as its raw name, such as "sh_summary".
    /// </summary>
    private string T(string key)
        => Strings.TryGetValue((_lang, key), out var v) ? v
         : Strings.TryGetValue(("en", key), out var e) ? e
         : key;

    /// <summary>
    /// Every Build method calls this right after AddWorksheet, so the right-to-left setting applies
    /// to each sheet separately rather than to the workbook as a whole.
    /// </summary>
    private void ApplyRtl(IXLWorksheet ws)
    {
        // When the flag is false the sheet keeps ClosedXML's default left-to-right direction.
        // Nothing is ever reset to false, because every worksheet is new.
        if (_isRtl)
            ws.RightToLeft = true;
    }
    /// <summary>
    /// Target shape for the JSON array stored in ComplianceResult.OptionGapsJson. System.Text.Json
    /// matches the JSON properties to these property names, case-sensitively by default, so the
    /// stored keys must read exactly "OptionName", "TriggerFeature" and so on.
    /// </summary>
    private sealed class OptionGapData
    {
        /// <summary>
        /// Defaults to an empty string so that a JSON object without this property still gives a
        /// non-null cell value.
        /// </summary>
        public string OptionName { get; set; } = "";
        public string TriggerFeature { get; set; } = "";
        /// <summary>
        /// The price of one processor for the option. It is decimal here and is converted to double
        /// only when written to a cell.
        /// </summary>
        public decimal PricePerProcessor { get; set; }
        public int ProcessorsAffected { get; set; }
        /// <summary>
        /// The stored exposure is written as it is, not recalculated from price times processors. A
        /// JSON value of 47500 with 2 processors and a total of 95000 shows 95000 even if the
        /// stored numbers do not agree.
        /// </summary>
        public decimal TotalExposure { get; set; }

        /// <summary>
        /// The public parameterless constructor lets JsonSerializer create an instance and then
        /// fill the public setters. When such a constructor exists, the serializer uses it instead
        /// of the five-argument one.
        /// </summary>
        public OptionGapData() { }

        /// <summary>
        /// Constructor for building an instance directly from values. It sets the same five
        /// properties that deserialization fills.
        /// </summary>
        public OptionGapData(string optionName, string triggerFeature,
                             decimal pricePerProcessor, int processorsAffected,
                             decimal totalExposure)
        {
            OptionName = optionName;
            TriggerFeature = triggerFeature;
            PricePerProcessor = pricePerProcessor;
            ProcessorsAffected = processorsAffected;
            TotalExposure = totalExposure;
        }
    }

    /// <summary>
    /// Only results, databases and hosts are required. Each optional list adds its sheet only when
    /// it is non-null and has at least one item. The workbook is written to a MemoryStream and
    /// disposed before the method returns, so the caller receives a self-contained byte array. An
    /// unsupported lang value falls back to English rather than throwing.
    /// </summary>
    public byte[] Generate(
        Organization org,
        IReadOnlyList<ComplianceResult> results,
        IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<LicenseEntitlement>? entitlements = null,
        IReadOnlyList<MiddlewareInstance>? middleware = null,
        IReadOnlyList<JavaInstallation>? javaInstalls = null,
        IReadOnlyList<ComplianceTrend>? trends = null,
        IReadOnlyList<LicenseRecommendation>? recommendations = null,
        IReadOnlyList<CloudOracleInstance>? cloudInstances = null,
        IReadOnlyList<WhatIfScenario>? whatIfScenarios = null,
        IReadOnlyList<ComplianceAlert>? alerts = null,
        IReadOnlyList<ScanSnapshot>? scanHistory = null,
        IReadOnlyList<AuditLogEntry>? auditLog = null,
        string lang = "en")
    {
        // Language codes outside the five that have entries in Strings, including differently
        // cased ones like "EN", fall back to "en". The comparison is exact and ordinal. Because of
        // this fallback, T only needs its English second step for keys that lack a translation.
        _lang = new[] { "en", "ar", "de", "fr", "ja" }.Contains(lang) ? lang : "en";
        // Arabic is the only right-to-left language among the five. This flag must be set before
        // the first Build call, because ApplyRtl reads it once per sheet.
        _isRtl = _lang == "ar";
        // The workbook is disposed when Generate returns, after SaveAs has copied its content into
        // the stream. Worksheet tab order follows the order of the Build calls below, so moving a
        // call reorders the tabs.
        using var wb = new XLWorkbook();

        // ── Sheet 1: Executive Summary ─────────────────────────────────────────
        BuildSummarySheet(wb, org, results, hosts, middleware, javaInstalls);

        // ── Sheet 2: Database Compliance ───────────────────────────────────────
        BuildDatabaseDetailSheet(wb, results, databases, hosts);

        // ── Sheet 3: Option Gaps ───────────────────────────────────────────────
        BuildOptionGapsSheet(wb, results);

        // ── Sheet 4: Servers ──────────────────────────────────────────────────
        if (hosts.Any())
            BuildServersSheet(wb, hosts);

        // ── Sheet 5: Entitlements ──────────────────────────────────────────────
        if (entitlements is { Count: > 0 })
            BuildEntitlementsSheet(wb, entitlements);

        // ── Sheet 6: Recommendations ───────────────────────────────────────────
        if (recommendations is { Count: > 0 })
            BuildRecommendationsSheet(wb, recommendations);

        // ── Sheet 7: Middleware ────────────────────────────────────────────────
        if (middleware is { Count: > 0 })
            BuildMiddlewareSheet(wb, middleware);

        // ── Sheet 8: Java ─────────────────────────────────────────────────────
        if (javaInstalls is { Count: > 0 })
            BuildJavaSheet(wb, javaInstalls);

        // ── Sheet 9: Cloud Instances ──────────────────────────────────────────
        if (cloudInstances is { Count: > 0 })
            BuildCloudSheet(wb, cloudInstances);

        // ── Sheet 10: What-If Scenarios ───────────────────────────────────────
        if (whatIfScenarios is { Count: > 0 })
            BuildWhatIfSheet(wb, whatIfScenarios);

        // ── Sheet 11: Alerts ──────────────────────────────────────────────────
        if (alerts is { Count: > 0 })
            BuildAlertsSheet(wb, alerts);

        // ── Sheet 12: Trend Data ───────────────────────────────────────────────
        if (trends is { Count: > 0 })
            BuildTrendSheet(wb, trends);

        // ── Sheet 13: Scan History ─────────────────────────────────────────────
        if (scanHistory is { Count: > 0 })
            BuildScanHistorySheet(wb, scanHistory);

        // ── Sheet 14: Audit Log ───────────────────────────────────────────────
        if (auditLog is { Count: > 0 })
            BuildAuditLogSheet(wb, auditLog);

        // ── Sheet: Disclaimer ─────────────────────────────────────────────────
        BuildDisclaimerSheet(wb, org);

        // ToArray copies the entire stream buffer whatever the current position is, so the stream
        // does not need to be rewound after SaveAs.
        using var ms = new MemoryStream();
        // The sheet names taken from Strings differ from one another within each language, which
        // the workbook needs because each AddWorksheet call creates a separately named tab. All of
        // them are also well under Excel's 31-character limit for sheet names.
        wb.SaveAs(ms);
        // The returned array owns its own copy of the bytes, so disposing the stream and workbook
        // afterwards does not affect it.
        return ms.ToArray();
    }

    /// <summary>
    /// Writes the title, the organization and the generation time, followed by a two-column table
    /// of metrics. The total exposure combines three sources: database results, middleware, and
    /// licensed Java installations. This sheet is always created, even when results is empty, in
    /// which case every count is 0 and the average compliance shows 100.
    /// </summary>
    private void BuildSummarySheet(XLWorkbook wb, Organization org,
        IReadOnlyList<ComplianceResult> results,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<MiddlewareInstance>? middleware = null,
        IReadOnlyList<JavaInstallation>? javaInstalls = null)
    {
        // This is the first AddWorksheet call, so this sheet becomes the first tab and opens by
        // default.
        var ws = wb.AddWorksheet(T("sh_summary"));
        ApplyRtl(ws);

        int r = 1;
        ws.Cell(r, 1).Value = T("report_title");
        ws.Cell(r, 1).Style.Font.Bold = true;
        ws.Cell(r, 1).Style.Font.FontSize = 16;
        // The title is merged across columns A to F so that it is not clipped when
        // AdjustToContents later sizes column A to the labels below.
        ws.Range(r, 1, r, 6).Merge();
        r += 2;

        // Uses CompanyName when it has text and falls back to Name. An empty CompanyName is
        // treated the same as a missing one. The disclaimer sheet uses the same rule.
        ws.Cell(r, 1).Value = T("organization"); ws.Cell(r, 2).Value = !string.IsNullOrEmpty(org.CompanyName) ? org.CompanyName : org.Name;
        ws.Cell(r, 2).Style.Font.Bold = true; r++;
        // The time is the moment of generation in UTC, not the time of any scan. The disclaimer
        // sheet reads the clock again, so the two stamps can differ by the time it takes to build
        // the sheets in between.
        ws.Cell(r, 1).Value = T("generated"); ws.Cell(r, 2).Value = DateTime.UtcNow;
        ws.Cell(r, 2).Style.DateFormat.Format = "yyyy-MM-dd HH:mm:ss UTC";
        r += 2;

        // Totals
        var totalExposure = results.Sum(r => r.TotalExposureUSD);
        // Null exposures count as zero, and a null middleware list gives zero. Worked example:
        // results of 10,000 and 5,000, middleware of 2,000 and null, and Java costs of 1,500
        // (licensed) and 800 (not licensed) give a grand total of 15,000 + 2,000 + 1,500 = 18,500.
        // The 800 is left out because only installations that require a license are summed.
        var mwExposure = middleware?.Sum(m => m.EstimatedExposureUSD ?? 0) ?? 0;
        var javaExposure = javaInstalls?.Where(j => j.RequiresLicense).Sum(j => j.EstimatedAnnualCostUSD ?? 0) ?? 0;
        var grandTotal = totalExposure + mwExposure + javaExposure;

        // Each tuple holds a label, a boxed value and an optional font color. The casts in the
        // first tuple fix the tuple types for the whole array. "Compliant" counts results with
        // zero exposure and "Non-Compliant" counts results with positive exposure, so a result
        // with negative exposure falls into neither count. The average compliance is rounded to
        // one decimal place, for example 87.46 becomes 87.5.
        var kvs = new[]
        {
            (T("total_servers"),   (object)hosts.Count,                    (XLColor?)null),
            (T("total_databases"), results.Count,                          null),
            (T("compliant"),       results.Count(r => r.TotalExposureUSD == 0), XLColor.Green),
            (T("non_compliant"),   results.Count(r => r.TotalExposureUSD > 0),  XLColor.Red),
            (T("total_exposure"),  grandTotal,                             XLColor.DarkRed),
            (T("avg_compliance"),  results.Any() ? Math.Round(results.Average(r => r.CompliancePercent), 1) : 100, null),
            (T("critical_risk"),   results.Count(r => r.RiskLevel == LordaVan.Core.Enums.RiskLevel.Critical), XLColor.DarkRed),
            (T("vmware_risk"),     results.Count(r => r.VmwareWarning), XLColor.Orange),
        };

        // The metric table starts two rows below the generation time. Its header covers only the
        // two columns that StyleHeader styles.
        ws.Cell(r, 1).Value = T("metric");
        ws.Cell(r, 2).Value = T("value");
        StyleHeader(ws.Range(r, 1, r, 2));
        r++;

        // A null color leaves the default font color, so only the metrics given a color in kvs are
        // tinted.
        foreach (var (label, value, color) in kvs)
        {
            ws.Cell(r, 1).Value = label;
            // Every metric is written as the text of its ToString result rather than as a number.
            // A null value becomes an empty cell.
            ws.Cell(r, 2).SetValue(value?.ToString() ?? "");
            // The currency format is set on every cell whose boxed value is a decimal. The counts
            // are ints, so they never receive it.
            if (value is decimal) ws.Cell(r, 2).Style.NumberFormat.Format = "$#,##0";
            if (color != null) ws.Cell(r, 2).Style.Font.FontColor = color;
            r++;
        }

        // Sizes all columns to their content. The merged title is not counted toward column A's
        // width.
        ws.Columns().AdjustToContents();
    }

    /// <summary>
    /// Writes one row per compliance result, joining each result to its database and that
    /// database's host by id. Rows are sorted by exposure from highest to lowest, and rows with
    /// positive exposure are tinted.
    /// </summary>
    private void BuildDatabaseDetailSheet(XLWorkbook wb, IReadOnlyList<ComplianceResult> results,
        IReadOnlyList<OracleDatabaseInstance> databases, IReadOnlyList<DiscoveredHost> hosts)
    {
        var ws = wb.AddWorksheet(T("sh_db"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("database"), T("host"), T("edition"), T("phys_cores"), T("eff_cores"),
                              T("core_factor"), T("proc_req"), T("proc_own"), T("proc_gap"),
                              T("compliance_pct"), T("exposure_usd"), T("risk_level"), T("vmware") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Sorting puts the highest exposure at the top. Results with equal exposure keep their
        // input order, because OrderByDescending is a stable sort.
        foreach (var res in results.OrderByDescending(r => r.TotalExposureUSD))
        {
            // This is a linear search through databases for each result, so the cost grows with
            // results times databases. When no database matches, or the database's host is not in
            // hosts, those cells show an em dash instead of failing.
            var db   = databases.FirstOrDefault(d => d.Id == res.DatabaseInstanceId);
            var host = db != null ? hosts.FirstOrDefault(h => h.Id == db.HostId) : null;

            // The name, host and edition columns come from the joined entities. Every numeric
            // column comes from the ComplianceResult itself, so the numbers still appear when the
            // join finds no database.
            ws.Cell(r, 1).Value  = db?.InstanceName ?? "—";
            ws.Cell(r, 2).Value  = host?.Hostname    ?? "—";
            ws.Cell(r, 3).Value  = db?.Edition.ToString() ?? "—";
            ws.Cell(r, 4).Value  = res.PhysicalCores;
            ws.Cell(r, 5).Value  = res.EffectiveCores;
            // The core factor is cast to double because it is written as a numeric cell value.
            ws.Cell(r, 6).Value  = (double)res.CoreFactor;
            ws.Cell(r, 7).Value  = res.ProcessorsRequired;
            ws.Cell(r, 8).Value  = res.ProcessorsOwned;
            ws.Cell(r, 9).Value  = res.ProcessorGap;
            // The quoted " %" in the format is literal text, so Excel does not multiply by 100 as
            // the % format would. A stored 87.5 displays as "87.5 %", and the value must therefore
            // already be a percentage.
            ws.Cell(r, 10).Value = (double)res.CompliancePercent;
            ws.Cell(r, 10).Style.NumberFormat.Format = "0.0\" %\"";
            ws.Cell(r, 11).Value = (double)res.TotalExposureUSD;
            ws.Cell(r, 11).Style.NumberFormat.Format = "$#,##0";
            // The risk enum's name is passed to the translation helper together with the current
            // language, so this column follows _lang like the T labels do.
            ws.Cell(r, 12).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateRisk(res.RiskLevel.ToString(), _lang);
            // Shows the localized "⚠️ YES" text when the VmwareWarning flag is set and the
            // localized "No" otherwise.
            ws.Cell(r, 13).Value = res.VmwareWarning ? T("yes_warn") : T("no");

            // Color non-compliant rows
            if (res.TotalExposureUSD > 0)
                ws.Range(r, 1, r, headers.Length).Style.Fill.BackgroundColor = XLColor.FromArgb(0xFE, 0xE2, 0xE2);

            // Red text for critical
            if (res.RiskLevel == LordaVan.Core.Enums.RiskLevel.Critical)
                ws.Cell(r, 12).Style.Font.FontColor = XLColor.DarkRed;

            // Red text for proc gap
            if (res.ProcessorGap > 0)
                ws.Cell(r, 9).Style.Font.FontColor = XLColor.Red;

            // The row counter only advances here, so each result takes exactly one row, and the
            // three highlight rules above apply to the row just written.
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes one row per option gap, taken from the JSON stored on each compliance result. Unlike
    /// the database sheet, the database name here comes from the result's DatabaseInstance
    /// navigation property and not from the databases list, so it shows an em dash when that
    /// property is not populated.
    /// </summary>
    private void BuildOptionGapsSheet(XLWorkbook wb, IReadOnlyList<ComplianceResult> results)
    {
        var ws = wb.AddWorksheet(T("sh_options"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("database"), T("option_name"), T("trigger_feature"), T("price_proc"), T("processors"), T("exposure") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Results with null or empty JSON are skipped before any parsing is attempted.
        foreach (var res in results.Where(r => !string.IsNullOrEmpty(r.OptionGapsJson)))
        {
            try
            {
                // The null-forgiving operator is justified by the filter above, which guarantees a
                // non-empty string here.
                var gaps = JsonSerializer.Deserialize<List<OptionGapData>>(res.OptionGapsJson!);
                // The JSON literal "null" deserializes to null, so that result adds no rows and
                // the loop moves on.
                if (gaps == null) continue;
                foreach (var gap in gaps)
                {
                    // One result can produce several rows, one per gap in its array, and each
                    // repeats the database name. An empty JSON array "[]" produces no rows. If
                    // parsing throws, the empty catch below drops only that result, and the
                    // remaining results still appear.
                    ws.Cell(r, 1).Value  = res.DatabaseInstance?.InstanceName ?? "—";
                    ws.Cell(r, 2).Value  = gap.OptionName;
                    ws.Cell(r, 3).Value  = gap.TriggerFeature;
                    ws.Cell(r, 4).Value  = (double)gap.PricePerProcessor;
                    ws.Cell(r, 4).Style.NumberFormat.Format = "$#,##0";
                    ws.Cell(r, 5).Value  = gap.ProcessorsAffected;
                    ws.Cell(r, 6).Value  = (double)gap.TotalExposure;
                    ws.Cell(r, 6).Style.NumberFormat.Format = "$#,##0";
                    ws.Cell(r, 6).Style.Font.FontColor = XLColor.DarkRed;
                    r++;
                }
            }
            catch { }
        }

        // After all results are processed, the sheet may contain only its header row if no result
        // had parsable gaps.
        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes one row per entitlement with a computed annual cost, and highlights support dates
    /// that are already past or fall within the next 90 days.
    /// </summary>
    private void BuildEntitlementsSheet(XLWorkbook wb, IReadOnlyList<LicenseEntitlement> entitlements)
    {
        var ws = wb.AddWorksheet(T("sh_entitlements"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("product"), T("metric"), T("quantity"), T("contract"),
                              T("support_expiry"), T("unit_price"), T("annual_cost") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        foreach (var e in entitlements)
        {
            ws.Cell(r, 1).Value = e.ProductName;
            // The metric type is written as the enum's name and is not translated.
            ws.Cell(r, 2).Value = e.MetricType.ToString();
            ws.Cell(r, 3).Value = e.Quantity;
            ws.Cell(r, 4).Value = e.ContractNumber ?? "—";
            // The date is written as formatted text rather than as an Excel date, so it sorts as a
            // string. The fixed yyyy-MM-dd pattern keeps that string order the same as date order.
            ws.Cell(r, 5).Value = e.SupportExpiry?.ToString("yyyy-MM-dd") ?? "—";
            // A missing unit price is shown as 0 rather than left blank, and the annual cost below
            // then also becomes 0.
            ws.Cell(r, 6).Value = (double)(e.UnitPrice ?? 0);
            ws.Cell(r, 6).Style.NumberFormat.Format = "$#,##0";
            // The annual cost is the unit price times the quantity, computed in decimal before the
            // conversion to double. For example, 47,500 × 4 gives 190,000. A null price gives 0.
            ws.Cell(r, 7).Value = (double)((e.UnitPrice ?? 0) * e.Quantity);
            ws.Cell(r, 7).Style.NumberFormat.Format = "$#,##0";

            // Highlight expiring soon
            if (e.SupportExpiry.HasValue && e.SupportExpiry.Value < DateTime.UtcNow.AddDays(90))
            {
                // Applied when the expiry is earlier than now plus 90 days in UTC, which includes
                // dates already in the past. An expiry exactly 90 days from now is not
                // highlighted, and a null expiry is never highlighted.
                ws.Cell(r, 5).Style.Font.FontColor = XLColor.Red;
                ws.Cell(r, 5).Style.Font.Bold = true;
            }
            r++;
        }

        ws.Columns().AdjustToContents();
    }

    /// <summary>
    /// Writes a title, a total-savings line and then a numbered table of recommendations sorted by
    /// savings. The table header sits on row 4, because the title takes row 1, the total takes row
    /// 2 and row 3 is left blank.
    /// </summary>
    private void BuildRecommendationsSheet(XLWorkbook wb, IReadOnlyList<LicenseRecommendation> recommendations)
    {
        var ws = wb.AddWorksheet(T("sh_recs"));
        ApplyRtl(ws);

        int r = 1;

        // Summary
        ws.Cell(r, 1).Value = T("opt_recs");
        // The title is bolder and larger than the table header rows, matching the title on the
        // summary sheet.
        ws.Cell(r, 1).Style.Font.Bold = true;
        ws.Cell(r, 1).Style.Font.FontSize = 14;
        // The merge spans eight columns, one fewer than the nine table columns below.
        ws.Range(r, 1, r, 8).Merge();
        r++;

        // The total includes every recommendation whatever its status, including dismissed and
        // implemented ones.
        var totalSavings = recommendations.Sum(r => r.EstimatedSavingsUSD);
        ws.Cell(r, 1).Value = T("total_savings");
        ws.Cell(r, 2).Value = (double)totalSavings;
        ws.Cell(r, 2).Style.NumberFormat.Format = "$#,##0";
        ws.Cell(r, 2).Style.Font.Bold = true;
        ws.Cell(r, 2).Style.Font.FontColor = XLColor.DarkGreen;
        // The "/year" suffix is written to its own cell, so the savings cell stays numeric and
        // keeps its currency format.
        ws.Cell(r, 3).Value = T("per_year");
        // Skips one blank row, so the header lands on row 4. This matches FreezeRows(4) at the end
        // of the method.
        r += 2;

        // Header
        var headers = new[] { "#", T("title"), T("description"), T("type"), T("savings_yr"),
                              T("effort_days"), T("downtime"), T("priority"), T("status") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // The number is assigned after sorting, so #1 is always the recommendation with the
        // largest savings.
        int num = 0;
        foreach (var rec in recommendations.OrderByDescending(r => r.EstimatedSavingsUSD))
        {
            num++;
            ws.Cell(r, 1).Value = num;
            // The title is translated by the helper, which also receives the recommendation's type
            // and the current language.
            ws.Cell(r, 2).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateTitle(rec.Title, rec.Type, _lang);
            ws.Cell(r, 2).Style.Font.Bold = true;
            // A null description is passed to the helper as an empty string. The helper also
            // receives the savings amount and the type along with the language.
            ws.Cell(r, 3).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateDescription(rec.Description ?? "", rec.Type, _lang, rec.EstimatedSavingsUSD);
            ws.Cell(r, 4).Value = rec.Type.ToString();
            ws.Cell(r, 5).Value = (double)rec.EstimatedSavingsUSD;
            ws.Cell(r, 5).Style.NumberFormat.Format = "$#,##0";
            ws.Cell(r, 5).Style.Font.FontColor = XLColor.DarkGreen;
            ws.Cell(r, 6).Value = rec.EffortDays;
            // Shows the localized "Yes" or "No" for whether the recommendation needs downtime.
            ws.Cell(r, 7).Value = rec.RequiresDowntime ? T("yes") : T("no");
            if (rec.RequiresDowntime) ws.Cell(r, 7).Style.Font.FontColor = XLColor.Orange;
            ws.Cell(r, 8).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslatePriority(rec.Priority, _lang);
            // The comparison is exact and case-sensitive, so a priority stored as "critical" is
            // not colored. The coloring is independent of the translated text written just above.
            if (rec.Priority == "Critical") ws.Cell(r, 8).Style.Font.FontColor = XLColor.DarkRed;
            // The first matching state wins: implemented, then accepted, then dismissed, then
            // pending. A recommendation that is both accepted and dismissed shows "Accepted", and
            // any recommendation with an ImplementedAt value shows "Implemented" whatever its
            // flags are.
            ws.Cell(r, 9).Value = rec.ImplementedAt.HasValue ? T("st_implemented")
                                 : rec.IsAccepted ? T("st_accepted")
                                 : rec.IsDismissed ? T("st_dismissed") : T("st_pending");
            r++;
        }

        ws.Columns().AdjustToContents();
        // This line runs after AdjustToContents, so it replaces the auto-size for the description
        // column with a fixed width.
        ws.Column(3).Width = 50;
        // Freezing four rows keeps the title, the total, the blank row and the table header
        // visible while scrolling, which matches the header position set by r += 2.
        ws.SheetView.FreezeRows(4);
    }

    /// <summary>
    /// Writes one row per middleware instance and a totals row directly under the last one. The
    /// total matches the middleware part of the grand total on the summary sheet.
    /// </summary>
    private void BuildMiddlewareSheet(XLWorkbook wb, IReadOnlyList<MiddlewareInstance> middleware)
    {
        var ws = wb.AddWorksheet(T("sh_middleware"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("product"), T("version"), T("host"), T("port"), T("status"), T("proc_required"), T("exposure") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        foreach (var mw in middleware)
        {
            ws.Cell(r, 1).Value = mw.ProductName;
            ws.Cell(r, 2).Value = mw.Version;
            // The host comes from the Host navigation property. It shows an em dash when that
            // property is not loaded.
            ws.Cell(r, 3).Value = mw.Host?.Hostname ?? "—";
            // A missing port is written as 0, not left blank, so 0 in this column means unknown.
            ws.Cell(r, 4).Value = mw.Port ?? 0;
            ws.Cell(r, 5).Value = TranslateMiddlewareStatus(mw.Status);
            // A missing processor count is also written as 0.
            ws.Cell(r, 6).Value = mw.ProcessorsRequired ?? 0;
            ws.Cell(r, 7).Value = (double)(mw.EstimatedExposureUSD ?? 0);
            ws.Cell(r, 7).Style.NumberFormat.Format = "$#,##0";
            r++;
        }

        // Totals
        ws.Cell(r, 6).Value = T("total");
        // The totals row follows the last data row with no gap, and its label sits in the
        // processors column, just left of the summed exposure.
        ws.Cell(r, 6).Style.Font.Bold = true;
        // Null exposures add 0. Worked example: instances with exposures of 12,000, null and 3,000
        // give a total of 15,000.
        ws.Cell(r, 7).Value = (double)middleware.Sum(m => m.EstimatedExposureUSD ?? 0);
        ws.Cell(r, 7).Style.NumberFormat.Format = "$#,##0";
        ws.Cell(r, 7).Style.Font.Bold = true;

        ws.Columns().AdjustToContents();
    }

    /// <summary>
    /// Writes one row per Java installation and highlights the ones that require a license with a
    /// row fill, a colored license cell and a suggested remediation.
    /// </summary>
    private void BuildJavaSheet(XLWorkbook wb, IReadOnlyList<JavaInstallation> javaInstalls)
    {
        var ws = wb.AddWorksheet(T("sh_java"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("host"), T("java_version"), T("vendor"), T("distribution"), T("oracle_java"),
                              T("license_req"), T("status"), T("est_annual_cost"), T("remediation") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        foreach (var j in javaInstalls)
        {
            ws.Cell(r, 1).Value = j.Host?.Hostname ?? "—";
            ws.Cell(r, 2).Value = j.JavaVersion;
            ws.Cell(r, 3).Value = j.JavaVendor;
            ws.Cell(r, 4).Value = j.Distribution.ToString();
            ws.Cell(r, 5).Value = j.IsOracleJava ? T("yes") : T("no");
            // Shows the localized "⚠️ YES" text when the installation requires a license and the
            // localized "No" otherwise.
            ws.Cell(r, 6).Value = j.RequiresLicense ? T("yes_warn") : T("no");
            ws.Cell(r, 7).Value = TranslateJavaStatus(j.Status);
            // The estimated cost is written for every installation, including unlicensed ones. The
            // summary's grand total, however, only includes installations that require a license.
            ws.Cell(r, 8).Value = (double)(j.EstimatedAnnualCostUSD ?? 0);
            ws.Cell(r, 8).Style.NumberFormat.Format = "$#,##0";
            // The remediation text appears only on rows that require a license. Every other row
            // shows an em dash.
            ws.Cell(r, 9).Value = j.RequiresLicense ? T("java_remed") : "—";

            // The fill spans all nine table columns, and the license cell gets a stronger text
            // color on top of it.
            if (j.RequiresLicense)
            {
                ws.Range(r, 1, r, headers.Length).Style.Fill.BackgroundColor = XLColor.FromArgb(0xFE, 0xF3, 0xC7);
                ws.Cell(r, 6).Style.Font.FontColor = XLColor.DarkRed;
            }
            r++;
        }

        ws.Columns().AdjustToContents();
    }

    /// <summary>
    /// Writes one row per cloud instance and a totals row for the monthly cost and savings columns,
    /// which sits directly under the last instance.
    /// </summary>
    private void BuildCloudSheet(XLWorkbook wb, IReadOnlyList<CloudOracleInstance> cloudInstances)
    {
        var ws = wb.AddWorksheet(T("sh_cloud"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("instance"), T("provider"), T("region"), T("instance_type"),
                              T("vcpus"), T("edition"), T("license_model"), T("proc_required"), T("monthly_cost"), T("byol_savings") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // The loop variable c is an instance here, while the header loop above uses c as a column
        // index. The two do not clash because each lives only in its own loop.
        foreach (var c in cloudInstances)
        {
            ws.Cell(r, 1).Value = c.InstanceName;
            ws.Cell(r, 1).Style.Font.Bold = true;
            ws.Cell(r, 2).Value = c.Provider.ToString();
            ws.Cell(r, 3).Value = c.Region;
            ws.Cell(r, 4).Value = c.InstanceClass;
            ws.Cell(r, 5).Value = c.VCPUs;
            ws.Cell(r, 6).Value = c.Edition.ToString();
            ws.Cell(r, 7).Value = c.LicenseModel.ToString();
            ws.Cell(r, 8).Value = c.OracleProcessorsRequired;
            ws.Cell(r, 9).Value = (double)c.EstimatedMonthlyCloudCostUSD;
            ws.Cell(r, 9).Style.NumberFormat.Format = "$#,##0";
            // Null savings are written as 0, so the column always holds a number.
            ws.Cell(r, 10).Value = (double)(c.BYOLSavingsUSD ?? 0);
            ws.Cell(r, 10).Style.NumberFormat.Format = "$#,##0";
            // The lifted comparison is false for null, so only positive savings turn green. Zero
            // and negative values stay in the default color.
            if (c.BYOLSavingsUSD > 0) ws.Cell(r, 10).Style.Font.FontColor = XLColor.DarkGreen;
            r++;
        }

        // Totals
        ws.Cell(r, 8).Value = T("totals");
        // The label goes in the processors column, next to the two summed columns, in the same
        // layout as the middleware totals row.
        ws.Cell(r, 8).Style.Font.Bold = true;
        // The monthly cost is summed without a null check, so this column is always present on
        // every instance.
        ws.Cell(r, 9).Value = (double)cloudInstances.Sum(c => c.EstimatedMonthlyCloudCostUSD);
        ws.Cell(r, 9).Style.NumberFormat.Format = "$#,##0";
        ws.Cell(r, 9).Style.Font.Bold = true;
        // Null savings add 0. For example, savings of 8,000, null and 2,000 give a total of
        // 10,000.
        ws.Cell(r, 10).Value = (double)cloudInstances.Sum(c => c.BYOLSavingsUSD ?? 0);
        ws.Cell(r, 10).Style.NumberFormat.Format = "$#,##0";
        ws.Cell(r, 10).Style.Font.Bold = true;

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes one row per trend point in date order, with counts, exposures, compliance and the
    /// changes from the previous point.
    /// </summary>
    private void BuildTrendSheet(XLWorkbook wb, IReadOnlyList<ComplianceTrend> trends)
    {
        var ws = wb.AddWorksheet(T("sh_trend"));
        ApplyRtl(ws);

        int r = 1;
        // The total-exposure header reuses the summary label and appends " ($)", which keeps it
        // consistent with the other currency headers.
        var headers = new[] { T("date"), T("servers"), T("databases"), T("compliant"), T("non_compliant"),
                              T("total_exposure") + " ($)", T("db_exposure"), T("opt_exposure"),
                              T("compliance_pct"), T("highest_risk"), T("critical"), T("high"), T("medium"), T("low"),
                              T("delta_exposure"), T("delta_compliance") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // This sheet sorts oldest first, unlike the alert, scan and audit sheets, which list the
        // newest entries first.
        foreach (var t in trends.OrderBy(t => t.Date))
        {
            ws.Cell(r, 1).Value = t.Date;
            ws.Cell(r, 1).Style.DateFormat.Format = "yyyy-MM-dd";
            ws.Cell(r, 2).Value = t.TotalServers;
            ws.Cell(r, 3).Value = t.TotalDatabases;
            ws.Cell(r, 4).Value = t.CompliantDatabases;
            ws.Cell(r, 5).Value = t.NonCompliantDatabases;
            ws.Cell(r, 6).Value = (double)t.TotalExposureUSD;
            ws.Cell(r, 6).Style.NumberFormat.Format = "$#,##0";
            ws.Cell(r, 7).Value = (double)t.DatabaseExposureUSD;
            ws.Cell(r, 7).Style.NumberFormat.Format = "$#,##0";
            ws.Cell(r, 8).Value = (double)t.OptionExposureUSD;
            ws.Cell(r, 8).Style.NumberFormat.Format = "$#,##0";
            // Uses the literal-percent format, so a stored value is shown as it is, for example
            // 92.3 displays as "92.3 %".
            ws.Cell(r, 9).Value = (double)t.OverallCompliancePercent;
            ws.Cell(r, 9).Style.NumberFormat.Format = "0.0\" %\"";
            // The highest risk is translated through the same helper used on the database sheet.
            ws.Cell(r, 10).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateRisk(t.HighestRisk.ToString(), _lang);
            ws.Cell(r, 11).Value = t.CriticalCount;
            ws.Cell(r, 12).Value = t.HighCount;
            ws.Cell(r, 13).Value = t.MediumCount;
            ws.Cell(r, 14).Value = t.LowCount;
            // A null delta, which the nullable type allows, is shown as 0 rather than left blank.
            ws.Cell(r, 15).Value = (double)(t.ExposureDeltaUSD ?? 0);
            ws.Cell(r, 15).Style.NumberFormat.Format = "$#,##0";
            // The compliance delta gets no number format. A null value is written as 0, the same
            // as the exposure delta.
            ws.Cell(r, 16).Value = (double)(t.ComplianceDelta ?? 0);
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes one row per discovered host, listing cores, sockets, core factor and virtualization.
    /// Generate only calls this method when hosts has at least one item.
    /// </summary>
    private void BuildServersSheet(XLWorkbook wb, IReadOnlyList<DiscoveredHost> hosts)
    {
        var ws = wb.AddWorksheet(T("sh_servers"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("hostname"), T("os"), T("phys_cores"), T("sockets"), T("core_factor"), T("virtualized"), T("virt_tech") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Hosts are written in input order, not sorted.
        foreach (var h in hosts)
        {
            ws.Cell(r, 1).Value = h.Hostname;
            ws.Cell(r, 1).Style.Font.Bold = true;
            ws.Cell(r, 2).Value = h.OperatingSystem ?? "—";
            ws.Cell(r, 3).Value = h.PhysicalCores;
            ws.Cell(r, 4).Value = h.PhysicalSockets;
            // The core factor is cast to double for the cell, the same as on the database sheet.
            ws.Cell(r, 5).Value = (double)h.CoreFactor;
            ws.Cell(r, 6).Value = h.IsVirtualized ? T("yes") : T("no");
            if (h.IsVirtualized) ws.Cell(r, 6).Style.Font.FontColor = XLColor.Orange;
            // The virtualization technology is written as the enum's name and is not translated.
            ws.Cell(r, 7).Value = h.VirtTech.ToString();
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes one row per scenario that is not archived, sorted by savings from highest to lowest.
    /// If every scenario is archived, the sheet is still created but holds only its header row.
    /// </summary>
    private void BuildWhatIfSheet(XLWorkbook wb, IReadOnlyList<WhatIfScenario> scenarios)
    {
        var ws = wb.AddWorksheet(T("sh_whatif"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("scenario"), T("description"), T("current_exp"), T("projected_exp"), T("wi_savings"),
                              T("current_compl"), T("projected_compl"), T("wi_status"), T("created_by") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Null savings sort as 0, so they fall below positive savings and above negative ones.
        foreach (var s in scenarios.Where(s => !s.IsArchived).OrderByDescending(s => s.SavingsUSD ?? 0))
        {
            ws.Cell(r, 1).Value = s.Name;
            ws.Cell(r, 1).Style.Font.Bold = true;
            ws.Cell(r, 2).Value = s.Description ?? "—";
            // Every nullable amount and percentage on this row is written as 0 when missing. A
            // scenario that has not been calculated therefore shows zeros, and the "Calculated?"
            // column tells them apart.
            ws.Cell(r, 3).Value = (double)(s.CurrentExposureUSD ?? 0);
            ws.Cell(r, 3).Style.NumberFormat.Format = "$#,##0";
            ws.Cell(r, 4).Value = (double)(s.ProjectedExposureUSD ?? 0);
            ws.Cell(r, 4).Style.NumberFormat.Format = "$#,##0";
            ws.Cell(r, 5).Value = (double)(s.SavingsUSD ?? 0);
            ws.Cell(r, 5).Style.NumberFormat.Format = "$#,##0";
            // Only positive savings turn green. The lifted comparison is false for null.
            if (s.SavingsUSD > 0) ws.Cell(r, 5).Style.Font.FontColor = XLColor.DarkGreen;
            ws.Cell(r, 6).Value = (double)(s.CurrentCompliancePercent ?? 0);
            ws.Cell(r, 6).Style.NumberFormat.Format = "0.0\" %\"";
            ws.Cell(r, 7).Value = (double)(s.ProjectedCompliancePercent ?? 0);
            ws.Cell(r, 7).Style.NumberFormat.Format = "0.0\" %\"";
            // Shows the localized "Yes" or "No" for whether the scenario has been calculated.
            ws.Cell(r, 8).Value = s.IsCalculated ? T("yes") : T("no");
            ws.Cell(r, 9).Value = s.CreatedBy;
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes the 100 newest alerts, newest first, with the severity colored and the title and
    /// message translated.
    /// </summary>
    private void BuildAlertsSheet(XLWorkbook wb, IReadOnlyList<ComplianceAlert> alerts)
    {
        var ws = wb.AddWorksheet(T("sh_alerts"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("date"), T("severity"), T("alert_title"), T("message"), T("database"), T("alert_read"), T("alert_dismissed") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Take(100) is applied after sorting, so older alerts beyond the first 100 are left out of
        // the sheet.
        foreach (var a in alerts.OrderByDescending(a => a.CreatedAt).Take(100))
        {
            ws.Cell(r, 1).Value = a.CreatedAt;
            ws.Cell(r, 1).Style.DateFormat.Format = "yyyy-MM-dd HH:mm";
            ws.Cell(r, 2).Value = a.Severity.ToString();
            // Critical, Error and Warning each have their own color. Every other severity value
            // falls through to blue.
            ws.Cell(r, 2).Style.Font.FontColor = a.Severity switch
            {
                LordaVan.Core.Enums.AlertSeverity.Critical => XLColor.DarkRed,
                LordaVan.Core.Enums.AlertSeverity.Error => XLColor.Red,
                LordaVan.Core.Enums.AlertSeverity.Warning => XLColor.Orange,
                _ => XLColor.Blue
            };
            ws.Cell(r, 2).Style.Font.Bold = true;
            // The title and the message are each passed to the helper with the current language,
            // independently of the T lookup.
            ws.Cell(r, 3).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateMessage(a.Title, _lang);
            ws.Cell(r, 3).Style.Font.Bold = true;
            ws.Cell(r, 4).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateMessage(a.Message, _lang);
            ws.Cell(r, 5).Value = a.DatabaseInstance?.InstanceName ?? "—";
            ws.Cell(r, 6).Value = a.IsRead ? T("yes") : T("no");
            ws.Cell(r, 7).Value = a.IsDismissed ? T("yes") : T("no");
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    private void BuildScanHistorySheet(XLWorkbook wb, IReadOnlyList<ScanSnapshot> scans)
    {
        var ws = wb.AddWorksheet(T("sh_scans"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("scan_date"), T("database"), T("host"), T("status"), T("duration"), T("hash") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // Writes only the 50 newest scans, ordered by start time.
        foreach (var s in scans.OrderByDescending(s => s.ScanStartedAt).Take(50))
        {
            ws.Cell(r, 1).Value = s.ScanStartedAt;
            ws.Cell(r, 1).Style.DateFormat.Format = "yyyy-MM-dd HH:mm";
            ws.Cell(r, 2).Value = s.DatabaseInstance?.InstanceName ?? "—";
            ws.Cell(r, 2).Style.Font.Bold = true;
            ws.Cell(r, 3).Value = s.DatabaseInstance?.Host?.Hostname ?? "—";
            // The status text is the same localized "Completed" label for every row. It is not
            // read from the snapshot.
            ws.Cell(r, 4).Value = T("st_completed");
            ws.Cell(r, 4).Style.Font.FontColor = XLColor.DarkGreen;
            // The duration is converted from milliseconds to seconds with one decimal place, for
            // example 12345 ms shows as "12.3s". N1 formats using the current culture, so the
            // decimal separator and digit grouping follow the server's culture.
            ws.Cell(r, 5).Value = $"{s.ScanDurationMs / 1000.0:N1}s";
            // Shows at most the first 16 characters of the hash. A shorter hash is shown in full,
            // and a null hash shows an em dash.
            ws.Cell(r, 6).Value = s.SnapshotHash?.Substring(0, Math.Min(16, s.SnapshotHash?.Length ?? 0)) ?? "—";
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes the 100 newest audit entries, newest first, and translates each description.
    /// </summary>
    private void BuildAuditLogSheet(XLWorkbook wb, IReadOnlyList<AuditLogEntry> logs)
    {
        var ws = wb.AddWorksheet(T("sh_auditlog"));
        ApplyRtl(ws);

        int r = 1;
        var headers = new[] { T("time"), T("action"), T("actor"), T("description") };
        for (int c = 0; c < headers.Length; c++) ws.Cell(r, c + 1).Value = headers[c];
        StyleHeader(ws.Range(r, 1, r, headers.Length));
        r++;

        // The list is cut to 100 entries after sorting, in the same way as the alerts sheet.
        foreach (var log in logs.OrderByDescending(l => l.CreatedAt).Take(100))
        {
            ws.Cell(r, 1).Value = log.CreatedAt;
            ws.Cell(r, 1).Style.DateFormat.Format = "yyyy-MM-dd HH:mm";
            ws.Cell(r, 2).Value = log.Action.ToString();
            ws.Cell(r, 2).Style.Font.Bold = true;
            ws.Cell(r, 3).Value = log.Actor;
            // Only the description is translated. The action is written as the enum's name, and
            // the actor is written as stored.
            ws.Cell(r, 4).Value = LordaVan.Reports.Helpers.ReportTranslationHelper.TranslateMessage(log.Description, _lang);
            r++;
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// Writes the disclaimer at fixed rows with blank rows between its parts. Generate always calls
    /// this method last, so the disclaimer is always the final tab.
    /// </summary>
    private void BuildDisclaimerSheet(XLWorkbook wb, Organization org)
    {
        var ws = wb.AddWorksheet(T("sh_disclaimer"));
        ApplyRtl(ws);

        // Row positions are hard-coded rather than counted, so adding a line here means shifting
        // the rows below by hand.
        ws.Cell(1, 1).Value = T("disc_title");
        ws.Cell(1, 1).Style.Font.Bold = true;
        ws.Cell(1, 1).Style.Font.FontSize = 16;
        ws.Cell(1, 1).Style.Font.FontColor = XLColor.DarkRed;

        // The long texts are merged across columns A to H and wrapped, so they stay readable
        // instead of running off to the right.
        ws.Cell(3, 1).Value = T("disclaimer");
        ws.Range(3, 1, 3, 8).Merge();
        ws.Cell(3, 1).Style.Alignment.WrapText = true;

        ws.Cell(5, 1).Value = T("disc_internal");
        // Uses the same organization-name fallback as the summary sheet.
        ws.Cell(6, 1).Value = !string.IsNullOrEmpty(org.CompanyName) ? org.CompanyName : org.Name;
        ws.Cell(6, 1).Style.Font.Bold = true;

        ws.Cell(8, 1).Value = T("generated");
        ws.Cell(8, 2).Value = DateTime.UtcNow;
        ws.Cell(8, 2).Style.DateFormat.Format = "yyyy-MM-dd HH:mm:ss UTC";

        ws.Cell(10, 1).Value = T("disc_consult");
        ws.Range(10, 1, 10, 8).Merge();
        ws.Cell(10, 1).Style.Alignment.WrapText = true;
        // This sheet does not call AdjustToContents. A fixed width for column A keeps the wrapped
        // paragraphs and the organization name readable.
        ws.Column(1).Width = 60;
    }

    /// <summary>
    /// Shared by every table sheet. Each caller passes exactly the cells of its header row, so the
    /// header style never spills into data columns.
    /// </summary>
    private static void StyleHeader(IXLRange range)
    {
        range.Style.Font.Bold = true;
        range.Style.Font.FontColor = XLColor.White;
        range.Style.Fill.BackgroundColor = XLColor.FromArgb(0x1E, 0x29, 0x3B);
        range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
    }

    /// <summary>
    /// Only Running and Stopped have translations. Any other status is written as its English enum
    /// name, whatever language is selected.
    /// </summary>
    private string TranslateMiddlewareStatus(LordaVan.Core.Enums.MiddlewareStatus status) =>
        status switch {
            LordaVan.Core.Enums.MiddlewareStatus.Running => T("mw_running"),
            LordaVan.Core.Enums.MiddlewareStatus.Stopped => T("mw_stopped"),
            _ => status.ToString()
        };

    /// <summary>
    /// Only the Active status is translated. Every other status is written as its enum name.
    /// </summary>
    private string TranslateJavaStatus(LordaVan.Core.Enums.JavaInstallationStatus status) =>
        status == LordaVan.Core.Enums.JavaInstallationStatus.Active ? T("java_active") : status.ToString();
}
