/*
 * Converts English report text into Arabic, German, French or Japanese: recommendation titles and
 * descriptions, import status messages, risk and priority labels, and numbered fix steps. It pulls
 * the variable parts out of the English with regular expressions and puts them back into
 * per-language format templates. Titles go through TryExtractArgs and then TitleTemplates,
 * descriptions use a per-type regex with DescTemplates, and step text is matched line by line
 * against StepTemplates. The three template tables are static and keyed by language code. When a
 * pattern, language or template does not fit, the English text is kept rather than an error being
 * raised.
 */
using System.Text.RegularExpressions;
using LordaVan.Core.Enums;

namespace LordaVan.Reports.Helpers;

public static class ReportTranslationHelper
{
    /// <summary>
    /// Title formats keyed by language code and recommendation type. {0} and {1} are filled in
    /// order from the values TryExtractArgs captures from the English title, so a language may
    /// reorder them: the Japanese Decommission entry puts the host {1} before the feature {0}. Each
    /// template uses exactly as many placeholders as its type's extraction returns. If a
    /// placeholder is added without a matching capture, string.Format throws, and TranslateTitle
    /// catches that and returns the English title.
    /// </summary>
    private static readonly Dictionary<(string Lang, RecommendationType Type), string> TitleTemplates = new()
    {
        { ("ar", RecommendationType.Decommission), "تعطيل {0} على {1}" },
        { ("de", RecommendationType.Decommission), "{0} auf {1} deaktivieren" },
        { ("fr", RecommendationType.Decommission), "Désactiver {0} sur {1}" },
        { ("ja", RecommendationType.Decommission), "{1}で{0}を無効化" },
        { ("ar", RecommendationType.OracleJdkRemoval), "استبدال {0} من تثبيتات Oracle Java" },
        { ("de", RecommendationType.OracleJdkRemoval), "{0} Oracle Java-Installationen ersetzen" },
        { ("fr", RecommendationType.OracleJdkRemoval), "Remplacer {0} installations Oracle Java" },
        { ("ja", RecommendationType.OracleJdkRemoval), "Oracle Java {0}件をリプレース" },
        { ("ar", RecommendationType.EEtoSE2), "تخفيض {0} من EE إلى SE2" },
        { ("de", RecommendationType.EEtoSE2), "{0} von EE auf SE2 herabstufen" },
        { ("fr", RecommendationType.EEtoSE2), "Rétrograder {0} de EE vers SE2" },
        { ("ja", RecommendationType.EEtoSE2), "{0}をEEからSE2にダウングレード" },
        { ("ar", RecommendationType.VMwareRepartition), "إصلاح تقسيم VMware المرن على {0}" },
        { ("de", RecommendationType.VMwareRepartition), "VMware Soft-Partitionierung auf {0} beheben" },
        { ("fr", RecommendationType.VMwareRepartition), "Corriger le partitionnement VMware sur {0}" },
        { ("ja", RecommendationType.VMwareRepartition), "{0}のVMwareソフトパーティション修正" },
        { ("ar", RecommendationType.ReturnCALs), "إرجاع {0} تراخيص زائدة لـ {1}" },
        { ("de", RecommendationType.ReturnCALs), "{0} überschüssige Lizenzen für {1} zurückgeben" },
        { ("fr", RecommendationType.ReturnCALs), "Retourner {0} licences excédentaires pour {1}" },
        { ("ja", RecommendationType.ReturnCALs), "{1}の余剰ライセンス{0}件を返却" },
        { ("ar", RecommendationType.Consolidate), "دمج {0} قواعد بيانات صغيرة" },
        { ("de", RecommendationType.Consolidate), "{0} kleine Datenbanken konsolidieren" },
        { ("fr", RecommendationType.Consolidate), "Consolider {0} petites bases de données" },
        { ("ja", RecommendationType.Consolidate), "小規模DB {0}件を統合" },
        { ("ar", RecommendationType.PrunNonProd), "مراجعة {0} قواعد بيانات غير إنتاجية" },
        { ("de", RecommendationType.PrunNonProd), "{0} Nicht-Produktionsdatenbanken überprüfen" },
        { ("fr", RecommendationType.PrunNonProd), "Examiner {0} bases non-production" },
        { ("ja", RecommendationType.PrunNonProd), "非本番DB {0}件をレビュー" },
        { ("ar", RecommendationType.PrunStoppedMiddleware), "إلغاء تثبيت {0} المتوقف على {1}" },
        { ("de", RecommendationType.PrunStoppedMiddleware), "Gestopptes {0} auf {1} deinstallieren" },
        { ("fr", RecommendationType.PrunStoppedMiddleware), "Désinstaller {0} arrêté sur {1}" },
        { ("ja", RecommendationType.PrunStoppedMiddleware), "{1}の停止中{0}をアンインストール" },
        { ("ar", RecommendationType.MiddlewareAudit), "مراجعة تراخيص {0} منتجات وسيط نشطة" },
        { ("de", RecommendationType.MiddlewareAudit), "Lizenzierung von {0} aktiven Middleware-Produkten prüfen" },
        { ("fr", RecommendationType.MiddlewareAudit), "Vérifier les licences de {0} produits middleware actifs" },
        { ("ja", RecommendationType.MiddlewareAudit), "アクティブなミドルウェア{0}製品のライセンス確認" },
    };

    // Description templates with {0}-{2} placeholders
    private static readonly Dictionary<(string Lang, RecommendationType Type), string> DescTemplates = new()
    {
        { ("ar", RecommendationType.Decommission), "الميزة '{0}' تتطلب ترخيص {1}. إذا لم تكن ضرورية، قم بتعطيلها لتوفير ${2}/سنوياً." },
        { ("de", RecommendationType.Decommission), "Feature '{0}' erfordert {1}-Lizenzierung. Wenn nicht geschäftskritisch, deaktivieren Sie es, um ${2}/Jahr zu sparen." },
        { ("fr", RecommendationType.Decommission), "La fonctionnalité '{0}' nécessite la licence {1}. Désactivez-la pour économiser ${2}/an." },
        { ("ja", RecommendationType.Decommission), "機能'{0}'は{1}ライセンスが必要です。不要であれば無効化して年間${2}節約。" },
        { ("ar", RecommendationType.OracleJdkRemoval), "تم العثور على {0} تثبيتات Oracle JDK تتطلب اشتراك Java SE Universal (${1}/سنوياً). توزيعات JDK مفتوحة المصدر بدائل مباشرة بدون تكلفة." },
        { ("de", RecommendationType.OracleJdkRemoval), "{0} Oracle JDK-Installationen gefunden, die Java SE Universal-Abonnement erfordern (${1}/Jahr). Open-Source-JDK-Distributionen sind Drop-in-Ersatz ohne Lizenzkosten." },
        { ("fr", RecommendationType.OracleJdkRemoval), "{0} installations Oracle JDK nécessitant l'abonnement Java SE Universal (${1}/an). Les distributions JDK open-source sont des remplacements directs sans coût." },
        { ("ja", RecommendationType.OracleJdkRemoval), "Oracle JDK {0}件がJava SE Universalサブスクリプション(年${1})を要します。オープンソースJDKに無償で置換可能。" },
        { ("ar", RecommendationType.PrunStoppedMiddleware), "{0} {1} متوقف لكنه لا يزال مثبتاً، مما يخلق تعرضاً بقيمة ${2}. أوراكل تحتسب البرامج المثبتة بغض النظر عن الاستخدام. قم بإلغاء التثبيت لإزالة المخاطر." },
        { ("de", RecommendationType.PrunStoppedMiddleware), "{0} {1} ist gestoppt, aber noch installiert — ${2} Lizenzrisiko. Oracle zählt installierte Software unabhängig von der Nutzung. Deinstallieren Sie es." },
        { ("fr", RecommendationType.PrunStoppedMiddleware), "{0} {1} est arrêté mais toujours installé, créant ${2} d'exposition. Oracle compte les logiciels installés. Désinstallez pour éliminer le risque." },
        { ("ja", RecommendationType.PrunStoppedMiddleware), "{0} {1}は停止中ですがインストール済みで${2}のリスクがあります。Oracleはインストール済みソフトウェアを計上します。アンインストールしてください。" },
        { ("ar", RecommendationType.MiddlewareAudit), "الوسيط النشط ({0}) لديه تعرض إجمالي ${1}. تحقق من تغطية العقود الحالية. إذا لم تكن ضرورية، قيّم البدائل مفتوحة المصدر (Tomcat, WildFly, Apache Camel)." },
        { ("de", RecommendationType.MiddlewareAudit), "Aktive Middleware ({0}) hat ${1} Gesamtrisiko. Prüfen Sie bestehende Oracle-Verträge. Falls nicht benötigt, erwägen Sie Open-Source-Alternativen (Tomcat, WildFly, Apache Camel)." },
        { ("fr", RecommendationType.MiddlewareAudit), "Le middleware actif ({0}) a ${1} d'exposition totale. Vérifiez les contrats Oracle existants. Évaluez les alternatives open-source (Tomcat, WildFly, Apache Camel)." },
        { ("ja", RecommendationType.MiddlewareAudit), "稼働中ミドルウェア({0})の総リスクは${1}です。既存Oracle契約を確認し、不要ならOSS代替(Tomcat, WildFly)を検討してください。" },
        { ("ar", RecommendationType.EEtoSE2), "قاعدة البيانات '{0}' تستخدم Enterprise Edition لكن حجم العمل يقترح أن Standard Edition 2 كافية، مما يوفر ${1}/سنوياً." },
        { ("de", RecommendationType.EEtoSE2), "Datenbank '{0}' nutzt Enterprise Edition, aber SE2 könnte ausreichen und ${1}/Jahr sparen." },
        { ("fr", RecommendationType.EEtoSE2), "La base '{0}' utilise Enterprise Edition mais SE2 pourrait suffire, économisant ${1}/an." },
        { ("ja", RecommendationType.EEtoSE2), "データベース'{0}'はEEを使用していますが、SE2で十分と思われ年間${1}の節約が可能です。" },
        { ("ar", RecommendationType.VMwareRepartition), "تم اكتشاف تقسيم ناعم VMware على {0}. تشترط أوراكل ترخيص جميع الأنوية الفعلية على مضيف ESXi، مما يزيد التعرض بمقدار ${1}/سنوياً. انتقل إلى التقسيم الصلب (Hard Partitioning) لتقليص عدد الأنوية المرخصة." },
        { ("de", RecommendationType.VMwareRepartition), "VMware Soft-Partitionierung auf {0} erkannt. Oracle erfordert die Lizenzierung aller physischen Kerne des ESXi-Hosts (${1}/Jahr Mehrrisiko). Wechseln Sie zu Hard-Partitionierung." },
        { ("fr", RecommendationType.VMwareRepartition), "Partitionnement souple VMware détecté sur {0}. Oracle exige la licence de tous les cœurs physiques ESXi (${1}/an de risque supplémentaire). Passez au partitionnement dur." },
        { ("ja", RecommendationType.VMwareRepartition), "{0}でVMwareソフトパーティショニングを検出。OracleはESXiホストの全物理コアのライセンスを要求(追加リスク${1}/年)。ハードパーティショニングへ移行してください。" },
        { ("ar", RecommendationType.ReturnCALs), "يوجد {0} تراخيص {1} زائدة بقيمة ${2}/سنوياً. تفاوض مع أوراكل على إعادة ترتيب العقد أو تقليص حجم التراخيص." },
        { ("de", RecommendationType.ReturnCALs), "{0} überschüssige {1}-Lizenzen für ${2}/Jahr. Verhandeln Sie mit Oracle über eine Vertragsanpassung oder Reduzierung." },
        { ("fr", RecommendationType.ReturnCALs), "{0} licences {1} excédentaires à ${2}/an. Négociez avec Oracle pour un ajustement contractuel ou une réduction." },
        { ("ja", RecommendationType.ReturnCALs), "{1}の余剰ライセンス{0}件(年${2})。Oracleと契約調整または削減を交渉してください。" },
        { ("ar", RecommendationType.Consolidate), "تم اكتشاف {0} قواعد بيانات صغيرة يمكن دمجها على خوادم أقل. الدمج يقلل عدد تراخيص المعالجات ويوفر ${1}/سنوياً." },
        { ("de", RecommendationType.Consolidate), "{0} kleine Datenbanken gefunden, die auf weniger Servern konsolidiert werden könnten. Konsolidierung reduziert Prozessorlizenzen und spart ${1}/Jahr." },
        { ("fr", RecommendationType.Consolidate), "{0} petites bases de données pouvant être consolidées sur moins de serveurs. La consolidation réduit les licences processeur et économise ${1}/an." },
        { ("ja", RecommendationType.Consolidate), "少数サーバーへ統合可能な小規模DB{0}件を発見。統合によりプロセッサライセンスを削減し年間${1}の節約が見込めます。" },
        { ("ar", RecommendationType.PrunNonProd), "تم اكتشاف {0} قواعد بيانات غير إنتاجية (اختبار/تطوير). تأكد من تغطيتها بعقود أوراكل أو أزلها لتوفير ${1}/سنوياً." },
        { ("de", RecommendationType.PrunNonProd), "{0} Nicht-Produktionsdatenbanken (Test/Entwicklung) gefunden. Stellen Sie sicher, dass diese durch Oracle-Verträge abgedeckt sind, oder entfernen Sie sie für ${1}/Jahr Ersparnis." },
        { ("fr", RecommendationType.PrunNonProd), "{0} bases non-production (test/développement) détectées. Vérifiez leur couverture contractuelle Oracle ou supprimez-les pour économiser ${1}/an." },
        { ("ja", RecommendationType.PrunNonProd), "非本番DB(テスト/開発){0}件を発見。Oracle契約の対象か確認するか、削除して年間${1}を節約してください。" },
    };

    // Step text mapping: English Fix steps → translated during generation. Using a dictionary of
    // known fixed-step formats. Where steps contain a dynamic value, it is carried over via {0}.
    private static readonly Dictionary<string, Dictionary<string, string>> StepTemplates = new()
    {
        // Decommission fix steps
        { "Verify '{0}' usage with DBA team",
          new Dictionary<string, string>
          {
              { "ar", "تحقق من استخدام '{0}' مع فريق DBA" },
              { "de", "Nutzung von '{0}' mit dem DBA-Team prüfen" },
              { "fr", "Vérifier l'utilisation de '{0}' avec l'équipe DBA" },
              { "ja", "'{0}'の使用状況をDBAチームで確認" },
          }
        },
        { "Disable feature if not needed", new Dictionary<string, string> { { "ar", "تعطيل الميزة إذا لم تكن ضرورية" }, { "de", "Funktion deaktivieren, wenn nicht benötigt" }, { "fr", "Désactiver la fonctionnalité si non nécessaire" }, { "ja", "不要な場合は機能を無効化" } } },
        { "Reset feature usage statistics", new Dictionary<string, string> { { "ar", "إعادة تعيين إحصائيات استخدام الميزة" }, { "de", "Nutzungsstatistiken der Funktion zurücksetzen" }, { "fr", "Réinitialiser les statistiques d'utilisation" }, { "ja", "機能使用統計をリセット" } } },
        { "Re-scan and verify compliance", new Dictionary<string, string> { { "ar", "إعادة الفحص والتحقق من الامتثال" }, { "de", "Erneut scannen und Compliance prüfen" }, { "fr", "Rescanner et vérifier la conformité" }, { "ja", "再スキャンしてコンプライアンスを確認" } } },
        { "Confirm Oracle Data Integrator is no longer required by any application", new Dictionary<string, string> { { "ar", "تأكد من أن Oracle Data Integrator لم يعد مطلوباً لأي تطبيق" }, { "de", "Bestätigen, dass Oracle Data Integrator von keiner Anwendung mehr benötigt wird" }, { "fr", "Confirmer qu'Oracle Data Integrator n'est plus requis par aucune application" }, { "ja", "Oracle Data Integratorがどのアプリケーションにも不要であることを確認" } } },
        { "Back up configuration if needed", new Dictionary<string, string> { { "ar", "نسخ احتياطي للإعدادات إذا لزم الأمر" }, { "de", "Konfiguration bei Bedarf sichern" }, { "fr", "Sauvegarder la configuration si nécessaire" }, { "ja", "必要に応じて設定をバックアップ" } } },
        { "Uninstall the product from Oracle Home", new Dictionary<string, string> { { "ar", "إلغاء تثبيت المنتج من Oracle Home" }, { "de", "Produkt aus Oracle Home deinstallieren" }, { "fr", "Désinstaller le produit depuis Oracle Home" }, { "ja", "Oracle Homeからプロダクトをアンインストール" } } },
        { "Remove from inventory (opatch lsinventory)", new Dictionary<string, string> { { "ar", "إزالة من الجرد (opatch lsinventory)" }, { "de", "Aus dem Inventar entfernen (opatch lsinventory)" }, { "fr", "Supprimer de l'inventaire (opatch lsinventory)" }, { "ja", "インベントリから削除 (opatch lsinventory)" } } },
        { "Re-scan to verify exposure reduction", new Dictionary<string, string> { { "ar", "إعادة الفحص للتحقق من تقليص التعرض" }, { "de", "Erneut scannen zur Bestätigung der Risikoreduzierung" }, { "fr", "Rescanner pour vérifier la réduction de l'exposition" }, { "ja", "再スキャンしてリスク削減を確認" } } },
        // Mw audit steps
        { "Inventory all middleware dependencies per application", new Dictionary<string, string> { { "ar", "جرد جميع تبعيات الوسيط لكل تطبيق" }, { "de", "Alle Middleware-Abhängigkeiten pro Anwendung inventarisieren" }, { "fr", "Inventorier toutes les dépendances middleware par application" }, { "ja", "アプリケーションごとのミドルウェア依存関係を棚卸し" } } },
        { "Check existing Oracle contracts for middleware entitlements", new Dictionary<string, string> { { "ar", "مراجعة عقود Oracle الحالية لتغطية الوسيط" }, { "de", "Bestehende Oracle-Verträge auf Middleware-Rechte prüfen" }, { "fr", "Vérifier les contrats Oracle existants pour les droits middleware" }, { "ja", "既存のOracle契約でミドルウェアのライセンスを確認" } } },
        { "Identify products replaceable with open-source alternatives", new Dictionary<string, string> { { "ar", "تحديد المنتجات القابلة للاستبدال ببدائل مفتوحة المصدر" }, { "de", "Produkte identifizieren, die durch Open-Source-Alternativen ersetzt werden können" }, { "fr", "Identifier les produits remplaçables par des alternatives open-source" }, { "ja", "オープンソース代替品に置き換え可能な製品を特定" } } },
        { "Plan migration for non-essential Oracle middleware", new Dictionary<string, string> { { "ar", "التخطيط لترحيل الوسيط Oracle غير الضروري" }, { "de", "Migration für nicht wesentliche Oracle-Middleware planen" }, { "fr", "Planifier la migration du middleware Oracle non essentiel" }, { "ja", "不要なOracleミドルウェアの移行を計画" } } },
        { "Re-negotiate contracts for required products", new Dictionary<string, string> { { "ar", "إعادة التفاوض على العقود للمنتجات الضرورية" }, { "de", "Verträge für erforderliche Produkte neu verhandeln" }, { "fr", "Renégocier les contrats pour les produits nécessaires" }, { "ja", "必要な製品の契約を再交渉" } } },
        // Java steps
        { "Inventory all Oracle JDK installations", new Dictionary<string, string> { { "ar", "جرد جميع تثبيتات Oracle JDK" }, { "de", "Alle Oracle JDK-Installationen inventarisieren" }, { "fr", "Inventorier toutes les installations Oracle JDK" }, { "ja", "すべてのOracle JDKインストールを棚卸し" } } },
        { "Test application with open-source JDK", new Dictionary<string, string> { { "ar", "اختبار التطبيق مع JDK مفتوح المصدر" }, { "de", "Anwendung mit Open-Source-JDK testen" }, { "fr", "Tester l'application avec un JDK open-source" }, { "ja", "オープンソースJDKでアプリケーションをテスト" } } },
        { "Replace JDK binaries (drop-in compatible)", new Dictionary<string, string> { { "ar", "استبدال ملفات JDK (متوافقة مباشرة)" }, { "de", "JDK-Binärdateien ersetzen (Drop-in-kompatibel)" }, { "fr", "Remplacer les binaires JDK (compatible en remplacement direct)" }, { "ja", "JDKバイナリを置き換え (ドロップイン互換)" } } },
        { "Update JAVA_HOME and PATH", new Dictionary<string, string> { { "ar", "تحديث JAVA_HOME و PATH" }, { "de", "JAVA_HOME und PATH aktualisieren" }, { "fr", "Mettre à jour JAVA_HOME et PATH" }, { "ja", "JAVA_HOMEとPATHを更新" } } },
        { "Verify application functionality", new Dictionary<string, string> { { "ar", "التحقق من عمل التطبيق بشكل صحيح" }, { "de", "Anwendungsfunktionalität überprüfen" }, { "fr", "Vérifier le bon fonctionnement de l'application" }, { "ja", "アプリケーションの動作を確認" } } },
        { "Remove Oracle JDK", new Dictionary<string, string> { { "ar", "إزالة Oracle JDK" }, { "de", "Oracle JDK entfernen" }, { "fr", "Supprimer Oracle JDK" }, { "ja", "Oracle JDKを削除" } } },
    };

    /// <summary>
    /// Example: "Disable Partitioning on PROD01" with Decommission and "fr" extracts
    /// ["Partitioning", "PROD01"] and gives "Désactiver Partitioning sur PROD01". Any language,
    /// type or title shape with no template or pattern yields the English title.
    /// </summary>
    public static string TranslateTitle(string englishTitle, RecommendationType type, string lang)
    {
        // The comparison is exact and case-sensitive, so "EN" is not caught here; it falls back
        // later because no template is keyed by it.
        if (lang == "en") return englishTitle;

        try
        {
            // A title that does not fit its type's English pattern yields null and is returned
            // unchanged before any template lookup.
            if (TryExtractArgs(englishTitle, type) is not object[] args) return englishTitle;
            // Languages other than ar, de, fr and ja, and types with no entry, find no template
            // and fall through to the English title.
            if (TitleTemplates.TryGetValue((lang, type), out var template))
            {
                // Fills the template by position; a FormatException from a mismatched template is
                // swallowed by the empty catch below.
                return string.Format(template, args);
            }
        }
        catch { }
        // Shared exit for a missing template and for any exception from extraction or formatting.
        return englishTitle;
    }

    /// <summary>
    /// Each recommendation type has its own regex over the English description. Captured amounts
    /// are passed as text, keeping their comma grouping: "$12,000/year" supplies "12,000", and the
    /// template adds its own literal "$", which string.Format leaves alone. Only the Decommission
    /// branch uses savings. Types with no branch return the English description.
    /// </summary>
    public static string TranslateDescription(string englishDesc, RecommendationType type, string lang, decimal savings)
    {
        // Null or empty input is returned as is, so null stays null for every language.
        if (lang == "en" || string.IsNullOrEmpty(englishDesc)) return englishDesc;

        try
        {
            // The branches are exclusive by type, so a description is tried against just one
            // pattern.
            if (type == RecommendationType.Decommission)
            {
                // "Feature 'Tuning Pack' triggered Diagnostics Pack licensing" captures "Tuning
                // Pack" and "Diagnostics Pack". The amount comes from savings formatted with N0
                // under the current culture, so 12345.6 becomes "12,346" under an English culture.
                var m = Regex.Match(englishDesc, @"Feature '([^']+)' triggered (.+?) licensing");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value, savings.ToString("N0"));
            }
            else if (type == RecommendationType.OracleJdkRemoval)
            {
                // The count must be digits right after "Found ". The lazy .*? moves on to the
                // first "$amount/year", skipping any earlier dollar figure not followed by
                // "/year".
                var m = Regex.Match(englishDesc, @"Found (\d+) Oracle JDK.*?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (type == RecommendationType.PrunStoppedMiddleware)
            {
                // The product name is taken lazily up to the first space followed by a dotted
                // version. "WebLogic Server 12.2.1 is stopped but still installed, creating
                // $45,000" gives "WebLogic Server", "12.2.1" and "45,000".
                var m = Regex.Match(englishDesc, @"(.+?) ([\d.]+) is stopped but still installed, creating \$([\d,]+)");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
            }
            else if (type == RecommendationType.MiddlewareAudit)
            {
                // Group 1 is the text inside the parentheses up to the first ") has $", so it can
                // hold a comma-separated product list.
                var m = Regex.Match(englishDesc, @"Running middleware \((.+?)\) has \$([\d,]+) total exposure");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (type == RecommendationType.EEtoSE2)
            {
                // The database name ends at the first quote followed by a space; the amount is the
                // first "$…/year" after it.
                var m = Regex.Match(englishDesc, @"Database '(.+?)' .+?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (type == RecommendationType.VMwareRepartition)
            {
                // The host is everything between the first "on " in the text, even one ending a
                // longer word, and the next period after it.
                var m = Regex.Match(englishDesc, @"on (.+?)\..+?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (type == RecommendationType.ReturnCALs)
            {
                // Captures count, license name and yearly amount in that order, matching {0}, {1}
                // and {2}. The Japanese template places {1} first.
                var m = Regex.Match(englishDesc, @"(\d+) excess (.+?) licenses.+?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
            }
            else if (type == RecommendationType.Consolidate)
            {
                // Keeps only the count before " small" and the first yearly amount after it.
                var m = Regex.Match(englishDesc, @"(\d+) small.+?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (type == RecommendationType.PrunNonProd)
            {
                // Same shape as the Consolidate case, anchored on " non-production" instead.
                var m = Regex.Match(englishDesc, @"(\d+) non-production.+?\$([\d,]+)/year");
                if (m.Success && DescTemplates.TryGetValue((lang, type), out var t))
                    return string.Format(t, m.Groups[1].Value, m.Groups[2].Value);
            }
        }
        catch { }
        // Reached when no branch applied, the pattern failed, the language had no template or
        // formatting threw.
        return englishDesc;
    }

    /// <summary>
    /// Recognizes two fixed status-message shapes and rebuilds them per language with interpolated
    /// strings. Any other message, and any language outside the four, comes back in English.
    /// </summary>
    public static string TranslateMessage(string englishMessage, string lang)
    {
        // Null or empty messages pass through unchanged, as in TranslateDescription.
        if (lang == "en" || string.IsNullOrEmpty(englishMessage)) return englishMessage;

        // Pattern: "LMS scripts imported for {host}. Total exposure: ${amount}. {count} optimization recommendations generated."
        var m1 = Regex.Match(englishMessage, @"LMS scripts imported for (.+?)\. Total exposure: \$(.+?)\. (\d+) optimization recommendations generated\.");
        // This pattern is tried first, and the first that matches decides the output. "LMS scripts
        // imported for db01. Total exposure: $1,200. 3 optimization recommendations generated."
        // with "de" becomes "LMS-Skripte für db01 importiert. Gesamtrisiko: $1,200. 3
        // Optimierungsempfehlungen generiert."
        if (m1.Success)
        {
            // The regex drops the dollar sign from the amount. Each interpolated string writes it
            // back, because "${exp}" in a C# interpolated string is a literal "$" followed by the
            // value.
            var host = m1.Groups[1].Value; var exp = m1.Groups[2].Value; var count = m1.Groups[3].Value;
            // A language with no arm gets the original English message.
            return lang switch
            {
                "ar" => $"تم استيراد سكربتات LMS لـ {host}. إجمالي التعرض: ${exp}. تم توليد {count} توصيات تحسين.",
                "de" => $"LMS-Skripte für {host} importiert. Gesamtrisiko: ${exp}. {count} Optimierungsempfehlungen generiert.",
                "fr" => $"Scripts LMS importés pour {host}. Exposition totale: ${exp}. {count} recommandations générées.",
                "ja" => $"{host}のLMSスクリプトをインポート。総リスク: ${exp}。{count}件の最適化推奨を生成。",
                _ => englishMessage
            };
        }

        // Pattern: "LMS Import completed for {host}. Exposure: ${amount}, Risk: {risk}"
        var m2 = Regex.Match(englishMessage, @"LMS Import completed for (.+?)\. Exposure: \$(.+?), Risk: (.+)");
        // Risk takes the rest of the message after "Risk: ".
        if (m2.Success)
        {
            var host = m2.Groups[1].Value; var exp = m2.Groups[2].Value; var risk = m2.Groups[3].Value;
            // The label is trimmed before lookup because TranslateRisk matches labels exactly; an
            // unknown label is kept as written.
            return lang switch
            {
                "ar" => $"اكتمل استيراد LMS لـ {host}. التعرض: ${exp}، المخاطر: {TranslateRisk(risk.Trim(), lang)}",
                "de" => $"LMS-Import für {host} abgeschlossen. Risiko: ${exp}, Stufe: {TranslateRisk(risk.Trim(), lang)}",
                "fr" => $"Import LMS terminé pour {host}. Exposition: ${exp}, Risque: {TranslateRisk(risk.Trim(), lang)}",
                "ja" => $"{host}のLMSインポート完了。リスク: ${exp}、レベル: {TranslateRisk(risk.Trim(), lang)}",
                _ => englishMessage
            };
        }

        // Neither known shape matched, so the message stays in English.
        return englishMessage;
    }

    /// <summary>
    /// Maps the four English risk labels by exact, case-sensitive comparison. Any other label or
    /// language is passed through, so "high" or "Severe" come back unchanged.
    /// </summary>
    public static string TranslateRisk(string level, string lang)
    {
        return lang switch
        {
            "ar" => level switch { "Critical" => "حرج", "High" => "عالي", "Medium" => "متوسط", "Low" => "منخفض", _ => level },
            "de" => level switch { "Critical" => "Kritisch", "High" => "Hoch", "Medium" => "Mittel", "Low" => "Niedrig", _ => level },
            "fr" => level switch { "Critical" => "Critique", "High" => "Élevé", "Medium" => "Moyen", "Low" => "Faible", _ => level },
            "ja" => level switch { "Critical" => "重大", "High" => "高", "Medium" => "中", "Low" => "低", _ => level },
            _ => level
        };
    }

    /// <summary>
    /// Uses the same label-to-word mapping as TranslateRisk, written out separately, so editing one
    /// does not change the other. Unknown priorities and languages pass through.
    /// </summary>
    public static string TranslatePriority(string priority, string lang)
    {
        return lang switch
        {
            "ar" => priority switch { "High" => "عالي", "Medium" => "متوسط", "Low" => "منخفض", "Critical" => "حرج", _ => priority },
            "de" => priority switch { "High" => "Hoch", "Medium" => "Mittel", "Low" => "Niedrig", "Critical" => "Kritisch", _ => priority },
            "fr" => priority switch { "High" => "Élevé", "Medium" => "Moyen", "Low" => "Faible", "Critical" => "Critique", _ => priority },
            "ja" => priority switch { "High" => "高", "Medium" => "中", "Low" => "低", "Critical" => "重大", _ => priority },
            _ => priority
        };
    }

    // Extract dynamic values from known title patterns
    private static object[]? TryExtractArgs(string title, RecommendationType type)
    {
        // Each type has one pattern whose groups become the title template's arguments in order; a
        // failed match or an unlisted type gives null. Patterns are lazy and unanchored. "Disable
        // (.+?) on (.+)" splits at the first " on ", so "Disable Real Application Clusters on
        // node1" gives "Real Application Clusters" and "node1". The VMwareRepartition pattern
        // keeps everything after the first "on ".
        return type switch
        {
            RecommendationType.Decommission => Regex.Match(title, @"Disable (.+?) on (.+)") is { Success: true } m ? new object[] { m.Groups[1].Value, m.Groups[2].Value } : null,
            RecommendationType.OracleJdkRemoval => Regex.Match(title, @"Replace (\d+) Oracle Java") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            RecommendationType.EEtoSE2 => Regex.Match(title, @"Downgrade (.+?) from") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            RecommendationType.VMwareRepartition => Regex.Match(title, @"on (.+)$") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            RecommendationType.ReturnCALs => Regex.Match(title, @"Return (\d+) excess licenses for (.+)") is { Success: true } m ? new object[] { m.Groups[1].Value, m.Groups[2].Value } : null,
            RecommendationType.Consolidate => Regex.Match(title, @"Consolidate (\d+)") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            RecommendationType.PrunNonProd => Regex.Match(title, @"Review (\d+)") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            RecommendationType.PrunStoppedMiddleware => Regex.Match(title, @"Decommission stopped (.+?) on (.+)") is { Success: true } m ? new object[] { m.Groups[1].Value, m.Groups[2].Value } : null,
            RecommendationType.MiddlewareAudit => Regex.Match(title, @"Review licensing for (\d+)") is { Success: true } m ? new object[] { m.Groups[1].Value } : null,
            _ => null
        };
    }

    // Translate fix steps (multi-line strings)
    public static string TranslateSteps(string steps, string lang)
    {
        // Null becomes an empty string here for every language, unlike the other Translate
        // methods, which return null as is.
        if (lang == "en" || string.IsNullOrEmpty(steps)) return steps ?? string.Empty;

        // Split by newlines, translate each known pattern
        var parts = steps.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Lines are rebuilt one by one and joined with '\n'. The split drops empty lines, and the
        // Trim below removes a "\r" left by "\r\n" endings. A line of only spaces survives the
        // split and comes out as an empty line.
        var result = new System.Text.StringBuilder();
        foreach (var part in parts)
        {
            // Trimming also removes leading indentation, which is not restored.
            var trimmed = part.Trim();
            // Separate leading number and dot: "1. Foo" -> "1. " + "Foo"
            var prefix = string.Empty;
            var content = trimmed;
            // A number prefix is recognized only when ". " sits at index 1 or 2, so "1. Foo" and
            // "12. Foo" split. "123. Foo" keeps the whole line as content, which then matches no
            // template. Any one or two characters before ". " count, as in "a. Foo".
            var dotIdx = trimmed.IndexOf(". ");
            if (dotIdx > 0 && dotIdx <= 2)
            {
                // The prefix includes the trailing space, so the number and ". " are written back
                // unchanged before the translated text.
                prefix = trimmed[..(dotIdx + 2)];
                content = trimmed[(dotIdx + 2)..];
            }

            string translatedContent = content;
            // Templates are tried in turn and the first hit ends the search; a line matching none
            // stays in English.
            foreach (var (key, translations) in StepTemplates)
            {
                // Placeholder keys become an anchored regex. Regex.Escape escapes "{" but not "}",
                // which is why the replacement target is @"\{0}". "Verify '{0}' usage with DBA
                // team" then matches "Verify 'Tuning Pack' usage with DBA team" and captures
                // "Tuning Pack".
                if (key.Contains("{0}"))
                {
                    // Pattern with placeholder: extract the variable part
                    var pattern = "^" + Regex.Escape(key).Replace(@"\{0}", "(.+)") + "$";
                    // This match is case-sensitive, unlike the plain-key comparison below, which
                    // ignores case.
                    var match = Regex.Match(content, pattern);
                    // If the step matches but the language has no entry, the loop keeps checking
                    // later keys.
                    if (match.Success && translations.TryGetValue(lang, out var tpl))
                    {
                        translatedContent = string.Format(tpl, match.Groups[1].Value);
                        break;
                    }
                }
                else if (content.Equals(key, StringComparison.OrdinalIgnoreCase) && translations.TryGetValue(lang, out var tpl))
                {
                    translatedContent = tpl;
                    break;
                }
            }

            // A newline goes before every line but the first, so the result has no trailing
            // newline.
            if (result.Length > 0) result.Append('\n');
            result.Append(prefix + translatedContent);
        }

        return result.ToString();
    }
}
