/*
 * Runs once at plugin load as a safety check of the installed mod setup, writing only to the
 * BepInEx log and deleting at most one leftover config file. Awake resolves the plugins folder and
 * the config folder through the path helpers, then caches the plugin folder names in one set that
 * every later check reads. The checks cover the MKP config file, the number of other mods next to
 * MKP, stray Translation files and a fixed list of conflicting translation mods. Each problem is
 * logged right away and also collected, so one combined error summary can be written at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;

/// <summary>
/// Plugin class whose only entry point is Awake; it keeps no fields, so every check works on local
/// values passed from Awake into CheckAndLog.
/// </summary>
[BepInPlugin("lanmetro", "RPKP_Safety", "6.2.0")]
public class RPKP_Safety : BaseUnityPlugin
{
    /// <summary>
    /// Does all of its work synchronously inside Awake, so the full scan and any file deletion
    /// finish while the plugin is being loaded.
    /// </summary>
    private void Awake()
    {
        // One outer try around the whole scan: an exception not caught by an inner handler skips
        // every remaining check and the final summary, and only the catch at the bottom logs it.
        try
        {
            Logger.LogInfo("RPKP 한글패치 안전검사 시작");

            // plugins 경로 탐색
            var pluginPath = FindPluginsPath();
            // Without a usable plugins folder nothing else runs, not even the config-folder
            // checks, because they are only reached after the folder names are cached.
            if (string.IsNullOrEmpty(pluginPath) || !Directory.Exists(pluginPath))
            {
                Logger.LogError($"RPKP_Safety: plugins 폴더를 찾을 수 없습니다: {pluginPath}");
                Logger.LogInfo("RPKP 한글패치 안전검사 종료");
                return;
            }

            // 모든 폴더 이름을 한 번만 읽어 캐시 (고속화)
            var folderNames = Directory.EnumerateDirectories(pluginPath)
                                       .Select(d => Path.GetFileName(d))
                                       .Where(n => !string.IsNullOrEmpty(n))
                                       .ToHashSet();

            // 건별 오류 메시지(최종 요약용)
            var allErrors = new List<string>();

            // --- Config 디렉터리에서 "Mod Korean Patch.txt" 검사 ---
            var hasMkpMod = folderNames.Contains("lanmetro-MKP");
            // May be null when neither BepInEx's config path nor the fallbacks exist; both
            // config-based checks below test for that and are then skipped.
            string configPath = GetConfigRootPath();

            // Stays null when the config folder is missing, the search fails, or no matching file
            // is found, and null is read as "file absent" in the case table below.
            string configFileFound = null;
            if (!string.IsNullOrEmpty(configPath) && Directory.Exists(configPath))
            {
                // Permission or IO errors while listing files are swallowed here so the remaining
                // checks still run.
                try
                {
                    // 우선 BepInEx/config/{RPKP} 를 우선 검사
                    var rpkpConfigDir = Path.Combine(configPath, "{RPKP}");
                    // When the {RPKP} subfolder exists only it is searched; a matching file lying
                    // directly in the config root is then not found.
                    var searchFolder = Directory.Exists(rpkpConfigDir) ? rpkpConfigDir : configPath;

                    // 파일명은 "Mod Korean Patch.txt" — 확장자 제외 이름 비교
                    configFileFound = Directory.EnumerateFiles(searchFolder, "*.txt", SearchOption.TopDirectoryOnly)
                        .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), "Mod Korean Patch", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    // 권한/IO 오류는 무시하고 계속 진행
                    configFileFound = null;
                }
            }

            // Four cases: MKP folder and file both present logs OK; file present without MKP
            // deletes the file; MKP present without the file is an error; neither present logs
            // nothing.
            if (hasMkpMod && !string.IsNullOrEmpty(configFileFound))
            {
                Logger.LogInfo("MKP 모드가 있고 요구 구성 파일이 존재합니다, 정상입니다.");
            }
            else if (!hasMkpMod && !string.IsNullOrEmpty(configFileFound))
            {
                // The message is stored before the delete is attempted, so the summary lists this
                // entry even when deletion fails, followed by a second entry holding the
                // exception.
                string msg = "MKP 모드가 없지만 잔여 구성 파일이 남아있습니다, 성능 개선을 위해 제거합니다.";
                Logger.LogWarning(msg);
                allErrors.Add(msg + $" 경로: {configFileFound}");
                try
                {
                    File.Delete(configFileFound);
                } 
                catch (Exception ex) {
                    string deleteMsg = $"RPKP_Safety: 잔여 구성 파일 삭제 중 예외가 발생했습니다: {ex}";
                    Logger.LogError(deleteMsg);
                    allErrors.Add(deleteMsg);
                }
            }
            else if (hasMkpMod && string.IsNullOrEmpty(configFileFound))
            {
                string msg = "MKP 모드가 있으나 요구 구성 파일이 누락되었습니다. MKP를 재설치해주세요.";
                Logger.LogError(msg);
                allErrors.Add(msg);
            }
            // 기타 경우는 메시지 출력 없음

            // --- RPKP 확장팩 존재/필요 검사 ---
            // folderNames 에는 이미 모든 플러그인 폴더명이 캐시되어 있음
            if (hasMkpMod)
            {
                // Counts every cached plugin folder except MKP itself, compared ignoring case.
                // Example: MKP plus three other folders gives 3, which passes; MKP plus two gives
                // 2 and produces the warning.
                int otherCount = folderNames.Count(n => !string.Equals(n, "lanmetro-MKP", StringComparison.OrdinalIgnoreCase));
                if (otherCount > 2)
                {
                    // 정상 (MKP + 다른 모드가 3개 이상)
                    Logger.LogInfo("MKP 확장팩이 있고 다른 모드가 4개 이상 있습니다. 정상입니다");
                }
                else
                {
                    // 경고 (MKP 외 다른 모드가 2개 이하)
                    var warnMsg = "현재 모드 구성이 MKP 확장팩을 필요로 하지 않습니다, 성능을 위해 제거하는걸 권장드립니다";
                    // This is a warning in the log, but it is still added to allErrors and so
                    // appears in the final error summary.
                    Logger.LogWarning(warnMsg);
                    allErrors.Add(warnMsg);
                }
            }
            // hasMkpMod가 false일 때는 출력 없음

            // --- Config 디렉터리에서 Translation 폴더 검사 ---
            if (!string.IsNullOrEmpty(configPath) && Directory.Exists(configPath))
            {
                // Listing the Translation tree can throw on permissions; such errors skip only
                // this check and add nothing to the summary.
                try
                {
                    // Checked directly under the config root, independent of whether the {RPKP}
                    // subfolder exists.
                    var translationPath = Path.Combine(configPath, "Translation");
                    // Any .txt file at any depth under config/Translation triggers the warning; an
                    // empty Translation folder, or one holding only other file types, does not.
                    bool translationExists = Directory.Exists(translationPath) && Directory.EnumerateFiles(translationPath, "*.txt", SearchOption.AllDirectories).Any();
                    if (translationExists)
                    {
                        var warnMsg = "타 언어패치 모드의 구성 파일이 감지되었습니다. 이는 충돌을 야기할 수 있습니다\nConfig editor에서 {RPKP}가 아닌 Translation이 붙은 txt 파일을 제거하는걸 권장드립니다\n혹은 모드팩 자체를 새로 구성해주세요, 한글화 시스템에 문제가 없다면 이 오류를 무시하셔도 좋습니다";
                        Logger.LogWarning(warnMsg);
                        allErrors.Add(warnMsg);
                    }
                }
                catch
                {
                    // IO 예외는 무시
                }
            }

            // 충돌 언어 패치 폴더 검사들

            CheckAndLog(folderNames, "Blend-REPO_Korean_Translation_BETA",
                "귀하의 모드 중에 REPO_Korean_Translation_BETA 모드가 있습니다!\n해당 모드는 더 이상 사용되지 않는 옛날 한글패치이며 RPKP와 충돌이 발생합니다\n번역 품질이 저하되며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Korean_Translation_BETA와의 충돌 없음, 정상입니다", allErrors);

            // Each CheckAndLog call is an exact folder-name lookup in the cached set; the order of
            // these calls sets the order of the log lines and of the summary entries.
            CheckAndLog(folderNames, "Hayrizan-XUnity_AutoTranslator",
                "귀하의 모드 중에 XUnity_AutoTranslator 모드가 있습니다!\n해당 모드는 RPKP에 이미 내장되어 있는 기능이며 RPKP와 충돌이 발생합니다\n번역이 고장날 수 있으며 오류가 발생하므로 제거하시기 바랍니다!",
                "XUnity_AutoTranslator와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "RTLC-REPO_Russian_Translation",
                "귀하의 모드 중에 REPO_Russian_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Russian_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "AmnesiaXII-REPO_ESP_Translation",
                "귀하의 모드 중에 REPO_ESP_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_ESP_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "xiandaoll-Simplified_Chinese_Translation",
                "귀하의 모드 중에 Simplified_Chinese_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "Simplified_Chinese_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "toored-Chinese_Translation",
                "귀하의 모드 중에 toored-Chinese_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "toored-Chinese_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "UncleDan-RU_PEREVOD_UNCLEDAN",
                "귀하의 모드 중에 RU_PEREVOD_UNCLEDAN 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "RU_PEREVOD_UNCLEDAN와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "UFresh-SPANISH_Translate_ESP",
                "귀하의 모드 중에 SPANISH_Translate_ESP 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "SPANISH_Translate_ESP와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Russian_kid-RU_REPEREVOD_RUSSIANKID",
                "귀하의 모드 중에 RU_REPEREVOD_RUSSIANKID 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "RU_REPEREVOD_RUSSIANKID와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "REPO_FUN-RepoFunTranslator",
                "귀하의 모드 중에 RepoFunTranslator 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "RepoFunTranslator와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "RasvetTM-BEST_Russian_Translate_REPO",
                "귀하의 모드 중에 BEST_Russian_Translate_REPO 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "BEST_Russian_Translate_REPO와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "QERT2002-REPO_Translator",
                "귀하의 모드 중에 REPO_Translator 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Translator와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "ProyeutuMontanies-REPO_Cantabrian_Translate",
                "귀하의 모드 중에 REPO_Cantabrian_Translate 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Cantabrian_Translate와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Piskotryasi-RU_ROFLOPEREVOD",
                "귀하의 모드 중에 RU_ROFLOPEREVOD 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "RU_ROFLOPEREVOD와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Omniscye-Sims_Translation",
                "귀하의 모드 중에 Sims_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "Sims_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Mlao-REPO_Translator_CN",
                "귀하의 모드 중에 REPO_Translator_CN 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Translator_CN와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "metastreum-REPO_French",
                "귀하의 모드 중에 REPO_French 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_French와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "makuromk6-REPO_JP_TranslationAndFont",
                "귀하의 모드 중에 REPO_JP_TranslationAndFont 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_JP_TranslationAndFont와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Kulis6k-Czech_Translate",
                "귀하의 모드 중에 Czech_Translate 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "Czech_Translate와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "JayDevelopment-TCTranslation",
                "귀하의 모드 중에 TCTranslation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "TCTranslation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Jajo-Polish_Translate",
                "귀하의 모드 중에 Polish_Translate 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "Polish_Translate와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "iFanat-REPO_TRANSLATOR_UA",
                "귀하의 모드 중에 REPO_TRANSLATOR_UA 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_TRANSLATOR_UA와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Ernedev-REPO_Turkish_Translate",
                "귀하의 모드 중에 REPO_Turkish_Translate 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Turkish_Translate와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "DarklightMods-REPO_German_Translations",
                "귀하의 모드 중에 REPO_German_Translations 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_German_Translations와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "ColoredNok-REPO_Thai_Translation",
                "귀하의 모드 중에 REPO_Thai_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Thai_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "xingKong-REPO_Simplified_Chinese_Translation",
                "귀하의 모드 중에 REPO_Simplified_Chinese_Translation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPO_Simplified_Chinese_Translation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "Rinary-Great_REPO_Translator",
                "귀하의 모드 중에 Great_REPO_Translator 모드가 있습니다!\n해당 모드는 RPKP가 사용하는 플러그인이 아니며 RPKP는 내장된 기능을 사용합니다!\n번역이 고장날 수 있으며 오류가 발생하므로 제거하시기 바랍니다!",
                "Great_REPO_Translator와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "saitogo-REPOJapaneseTranslation",
                "귀하의 모드 중에 REPOJapaneseTranslation 모드가 있습니다!\n해당 모드는 RPKP와는 다른 언어의 언어패치 모드이며 RPKP와 충돌이 발생합니다\n번역이 중첩되거나 고장나며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPOJapaneseTranslation와의 충돌 없음, 정상입니다", allErrors);

            CheckAndLog(folderNames, "bipo-REPOKorean",
                "귀하의 모드 중에 REPOKorean 모드가 있습니다!\n해당 모드는 RPKP와는 다른 한글패치이며 RPKP와 충돌이 발생합니다\n번역 품질이 저하되며 오류가 발생하므로 제거하시기 바랍니다!",
                "REPOKorean와의 충돌 없음, 정상입니다", allErrors);

            // 최종 요약
            if (allErrors.Count > 0)
            {
                // Written only when at least one problem was collected; the entries are joined in
                // the order they were added, with a dashed separator line between them.
                Logger.LogError($"RPKP_Safety: 검출된 문제들 총 {allErrors.Count}건:\n" + string.Join("\n-----\n", allErrors));
            }
            // Not reached when the plugins folder is missing, since that path returns early after
            // writing its own end line.
            Logger.LogInfo("RPKP 한글패치 안전검사 종료");
        }
        catch (Exception ex)
        {
            // Logs the full exception text; the end-of-check info line is not written on this
            // path.
            Logger.LogError($"RPKP_Safety: 플러그인 검사 중 예외가 발생했습니다: {ex}");
        }
    }

    // BepInEx/plugins 폴더 경로 찾기 (우선 BepInEx 루트 찾고 plugins 반환, 그렇지 않으면 fallback)
    private string FindPluginsPath()
    {
        // Starts from this plugin's own assembly file, so the plugins folder is found relative to
        // where the DLL was loaded from.
        var asmPath = Assembly.GetExecutingAssembly().Location;
        // Location is an empty string for an assembly loaded from bytes rather than a file, so the
        // directory walk is skipped and BepInEx's own paths are used instead.
        if (string.IsNullOrEmpty(asmPath)) return TryFallbackPluginPath();

        // Walks upward one parent at a time. Example: from BepInEx/plugins/X the first two levels
        // have no plugins child, then the BepInEx level does and its plugins folder is returned.
        var dir = Path.GetDirectoryName(asmPath);
        while (!string.IsNullOrEmpty(dir))
        {
            var possiblePlugins = Path.Combine(dir, "plugins");
            // The nearest ancestor that has a direct plugins child wins, before the name check
            // below is reached.
            if (Directory.Exists(possiblePlugins)) return possiblePlugins;

            // 만약 현재 폴더 이름이 BepInEx이면 plugins를 확인해본다
            if (string.Equals(Path.GetFileName(dir), "BepInEx", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // A recursive search that may throw on an unreadable subfolder; the empty
                    // catch lets the walk continue upward.
                    var p = Directory.EnumerateDirectories(dir, "plugins", SearchOption.AllDirectories).FirstOrDefault();
                    if (!string.IsNullOrEmpty(p)) return p;
                }
                catch { }
            }

            // Becomes null or empty once the root is passed, which ends the loop.
            dir = Path.GetDirectoryName(dir);
        }

        // Reached when no ancestor produced a plugins folder; this result may be null, which Awake
        // checks.
        return TryFallbackPluginPath();
    }

    // BepInEx 내부 config 폴더(예: BepInEx/config)를 반환
    private string GetConfigRootPath()
    {
        // BepInEx's configured config path is used first, and only when that folder actually
        // exists on disk.
        try
        {
            var bepConfigPath = BepInEx.Paths.ConfigPath; // BepInEx/config
            if (!string.IsNullOrEmpty(bepConfigPath) && Directory.Exists(bepConfigPath)) return bepConfigPath;
        }
        catch { }

        // fallback: BepInEx 루트 아래 config 시도
        return TryFallbackConfigPath();
    }

    /// <summary>
    /// Tries BepInEx's plugin path, then a plugins folder under the BepInEx root, and returns null
    /// when neither exists or both lookups throw.
    /// </summary>
    private string TryFallbackPluginPath()
    {
        try
        {
            // Each lookup sits in its own try so a failure in the first still lets the root-based
            // attempt run.
            var bepPluginPath = BepInEx.Paths.PluginPath;
            if (!string.IsNullOrEmpty(bepPluginPath) && Directory.Exists(bepPluginPath)) return bepPluginPath;
        }
        catch { }

        try
        {
            var root = BepInEx.Paths.BepInExRootPath;
            if (!string.IsNullOrEmpty(root))
            {
                var p = Path.Combine(root, "plugins");
                if (Directory.Exists(p)) return p;
            }
        }
        catch { }

        // Callers treat null as "not found"; FindPluginsPath hands it on to Awake, which then
        // stops early.
        return null;
    }

    // fallback: BepInEx 루트 아래 config 폴더를 찾아 반환
    private string TryFallbackConfigPath()
    {
        // First attempt: a config folder directly under the BepInEx root.
        try
        {
            var root = BepInEx.Paths.BepInExRootPath;
            if (!string.IsNullOrEmpty(root))
            {
                var cfg = Path.Combine(root, "config");
                if (Directory.Exists(cfg)) return cfg;
            }
        }
        catch { }

        // 마지막으로 현재 plugins 경로의 상위에서 BepInEx/config 찾기 시도
        try
        {
            // Second attempt: the config folder next to the resolved plugins folder, found through
            // the same fallback used for plugin lookup rather than the assembly walk.
            var pluginPath = TryFallbackPluginPath();
            if (!string.IsNullOrEmpty(pluginPath))
            {
                // The parent of the plugins folder is taken as the BepInEx root; its config child
                // is returned only if it exists.
                var maybeRoot = Path.GetDirectoryName(pluginPath); // BepInEx
                if (!string.IsNullOrEmpty(maybeRoot))
                {
                    var cfg = Path.Combine(maybeRoot, "config");
                    if (Directory.Exists(cfg)) return cfg;
                }
            }
        }
        catch { }

        // Null here makes Awake skip the MKP config-file check and the Translation-folder check.
        return null;
    }

    // 개별 검사: 해당 폴더가 있으면 오류 로그 출력 및 allErrors에 추가, 없으면 OK 로그 출력
    private void CheckAndLog(HashSet<string> folderNames, string folderKey, string errorMessage, string okMessage, List<string> errorList)
    {
        // Exact lookup in the cached set; no disk access happens here, so a folder created after
        // caching is not seen.
        if (folderNames.Contains(folderKey))
        {
            // The same text is both logged and stored, so it appears twice: once immediately and
            // once inside the final summary.
            Logger.LogError(errorMessage);
            errorList.Add(errorMessage);
        }
        else
        {
            // The OK line is written for every listed folder that is absent, so a clean setup
            // still logs one line per check.
            Logger.LogInfo(okMessage);
        }
    }
}
