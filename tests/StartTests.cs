/*
 * Runs the built example program as a separate dotnet process on a throwaway game folder that
 * holds the built plugins. It feeds the program commands on standard input, then checks the log,
 * the config files and the Localizations folder. Game builds the folder; Run starts the program
 * with that folder as its one argument, closes its input so the command loop ends, and returns
 * everything printed to standard output; Count tallies a phrase in that output. The assembly
 * attribute below runs every test in the assembly one at a time, including the in-process notice
 * tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plugins as the start runs them: the example program as a process on a game folder made here
public class StartTests
{
    /// <summary>
    /// These six translation files are copied in beside the plugins. They are expected to be
    /// installed into Localizations and then removed.
    /// </summary>
    static readonly string[] TargetFiles = { "Game.tsv", "HUD.tsv", "Menu.tsv", "Input.tsv", "Subtitles.tsv", "TTS.tsv" };

    // A game folder with the built plugins and their files in plugins/RPKP, and these plugin folders beside it
    static string Game(params string[] pluginFolders)
    {
        string game = Directory.CreateTempSubdirectory("rpkp-game").FullName;
        string plugins = Plugins(game);
        Directory.CreateDirectory(Config(game));
        // RPKP's own folder is always created, so it counts among the plugin folders in every
        // test.
        foreach (var folder in pluginFolders.Append("RPKP")) Directory.CreateDirectory(Path.Combine(plugins, folder));
        // The files are taken from the test's output folder, so the build must place the six files
        // and both plugin DLLs there.
        foreach (var file in TargetFiles.Append("RPKP_Safety.dll").Append("RPKP_Translation_Patcher.dll"))
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(plugins, "RPKP", file));
        return game;
    }

    static string Config(string game) => Path.Combine(game, "BepInEx", "config");
    static string Plugins(string game) => Path.Combine(game, "BepInEx", "plugins");
    static string Localizations(string game) => Path.Combine(game, "REPO_Data", "StreamingAssets", "Localizations");

    static string Run(string game, string input)
    {
        // Standard error is not redirected, so the usage line and unknown-command messages never
        // reach the returned log.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        start.ArgumentList.Add(game);
        using var process = Process.Start(start);
        process.StandardInput.Write(input);
        // Closing the input makes ReadLine return null, so the program ends its loop and returns 0
        // even without a quit command.
        process.StandardInput.Close();
        // Output is read to the end before waiting, so the child cannot block on a full output
        // pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // An exit code of 0 rules out the usage error, which returns 2.
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>
    /// Counts non-overlapping matches. For example, "a,b,a" split on "a" gives three pieces, so the
    /// count is 3 - 1 = 2.
    /// </summary>
    static int Count(string log, string part) => log.Split(part).Length - 1;

    [Fact]
    public void ConflictingPluginFoldersAreLoggedAndSummarised()
    {
        // The log names each conflicting mod by the part of its folder name after the hyphen.
        string log = Run(Game("Hayrizan-XUnity_AutoTranslator", "bipo-REPOKorean"), "");
        Assert.Contains("[Error  :RPKP_Safety] 귀하의 모드 중에 XUnity_AutoTranslator 모드가 있습니다!", log);
        Assert.Contains("[Error  :RPKP_Safety] 귀하의 모드 중에 REPOKorean 모드가 있습니다!", log);
        Assert.Contains("[Info   :RPKP_Safety] REPO_Russian_Translation와의 충돌 없음, 정상입니다", log);
        // The summary must come after the start of the log, with entries separated by "-----". The
        // closing line must come after the summary.
        int summary = log.IndexOf("RPKP_Safety: 검출된 문제들 총 2건:\n귀하의 모드 중에 XUnity_AutoTranslator", StringComparison.Ordinal);
        Assert.True(summary > 0);
        Assert.Contains("오류가 발생하므로 제거하시기 바랍니다!\n-----\n귀하의 모드 중에 REPOKorean", log);
        Assert.True(log.IndexOf("[Info   :RPKP_Safety] RPKP 한글패치 안전검사 종료", StringComparison.Ordinal) > summary);
    }

    [Fact]
    public void MkpConfigFileIsLookedForInRpkpFolderElseInConfig()
    {
        const string ok = "[Info   :RPKP_Safety] MKP 모드가 있고 요구 구성 파일이 존재합니다, 정상입니다.";
        const string missing = "[Error  :RPKP_Safety] MKP 모드가 있으나 요구 구성 파일이 누락되었습니다. MKP를 재설치해주세요.";
        string game = Game("lanmetro-MKP");
        // The {RPKP} folder decides where the MKP config file is looked for.
        string rpkp = Directory.CreateDirectory(Path.Combine(Config(game), "{RPKP}")).FullName;
        string inRpkp = Path.Combine(rpkp, "Mod Korean Patch.txt"), inConfig = Path.Combine(Config(game), "Mod Korean Patch.txt");
        File.WriteAllText(inRpkp, "");
        Assert.Contains(ok, Run(game, ""));

        // While {RPKP} exists, config itself is not searched
        File.Move(inRpkp, inConfig);
        // Once {RPKP} is deleted, the copy in config itself is found.
        Assert.Contains(missing, Run(game, ""));
        Directory.Delete(rpkp);
        Assert.Contains(ok, Run(game, ""));

        // Without MKP the file is a leftover: warned of and deleted
        Directory.Delete(Path.Combine(Plugins(game), "lanmetro-MKP"));
        // Removing MKP turns the remaining config file into a leftover.
        string log = Run(game, "");
        Assert.Contains("[Warning:RPKP_Safety] MKP 모드가 없지만 잔여 구성 파일이 남아있습니다, 성능 개선을 위해 제거합니다.", log);
        Assert.Contains($"경로: {inConfig}", log);
        Assert.False(File.Exists(inConfig));
    }

    [Fact]
    public void MkpWantsThreeOtherPluginFolders()
    {
        // RPKP's own folder counts among the others
        string game = Game("lanmetro-MKP", "A");
        Assert.Contains("[Warning:RPKP_Safety] 현재 모드 구성이 MKP 확장팩을 필요로 하지 않습니다", Run(game, ""));
        Directory.CreateDirectory(Path.Combine(Plugins(game), "B"));
        Assert.Contains("[Info   :RPKP_Safety] MKP 확장팩이 있고 다른 모드가 4개 이상 있습니다. 정상입니다", Run(game, ""));
    }

    [Fact]
    public void TxtFileAtAnyDepthUnderTranslationWarns()
    {
        const string warning = "[Warning:RPKP_Safety] 타 언어패치 모드의 구성 파일이 감지되었습니다.";
        string game = Game();
        // The folder is three levels below Translation. A .md file there gives no warning, but a
        // .txt file does.
        string deep = Directory.CreateDirectory(Path.Combine(Config(game), "Translation", "ko", "Text")).FullName;
        File.WriteAllText(Path.Combine(deep, "notes.md"), "");
        Assert.DoesNotContain(warning, Run(game, ""));
        File.WriteAllText(Path.Combine(deep, "a.txt"), "");
        Assert.Contains(warning, Run(game, ""));
    }

    [Fact]
    public void TranslationFilesAreInstalledThenRemovedOnceAtQuitOrProcessExit()
    {
        string game = Game();
        // On quit, both the quit handler and the process-exit handler run, yet each file is
        // reported removed exactly once. The trailing newline makes each count match a whole line.
        string log = Run(game, "quit\n");
        Assert.Contains("[RPKP] OnApplicationQuit 감지됨.", log);
        Assert.Contains("[RPKP] AppDomain.ProcessExit 감지됨.", log);
        foreach (var file in TargetFiles)
        {
            Assert.Contains($"[Info   :RPKP_Translation_Patcher] 설치 완료: {file}", log);
            Assert.Equal(1, Count(log, $"[Info   :RPKP_Translation_Patcher] 제거 완료: {file}\n"));
        }
        // The handler that runs second does not log that there is nothing left to remove.
        Assert.DoesNotContain("제거할 파일이 없습니다", log);
        Assert.Empty(Directory.GetFiles(Localizations(game)));

        // Killed rather than quit: ProcessExit alone removes them
        log = Run(game, "");
        // No quit command is sent here, so the end of input stands in for a killed game.
        Assert.DoesNotContain("OnApplicationQuit", log);
        Assert.Contains("[RPKP] AppDomain.ProcessExit 감지됨.", log);
        Assert.Equal(TargetFiles.Length, Count(log, "제거 완료: "));
        Assert.Empty(Directory.GetFiles(Localizations(game)));
    }

    [Fact]
    public void DeleteProtocolFalseKeepsTheFilesAndAMissingFileIsSkipped()
    {
        string game = Game();
        Run(game, "quit\n");
        // The name is the plugin's GUID plus ".cfg", as the stub's BaseUnityPlugin builds it.
        string cfg = Path.Combine(Config(game), "lanmetro.rpkp_translation_patcher.cfg");
        string text = File.ReadAllText(cfg);
        Assert.Contains("[General]\n## true: 게임을 종료하면 설치한 번역 파일을 제거합니다.", text);
        // The stub writes booleans with Convert.ToString, so the file holds "True". A lowercase
        // "false" still reads back as false through Convert.ChangeType.
        File.WriteAllText(cfg, text.Replace("DeleteProtocol = True", "DeleteProtocol = false"));
        // With HUD.tsv missing from the plugin folder, the other five files are installed and
        // kept.
        File.Delete(Path.Combine(Plugins(game), "RPKP", "HUD.tsv"));

        string log = Run(game, "quit\n");
        Assert.Contains("[Warning:RPKP_Translation_Patcher] 파일을 찾지 못했습니다: HUD.tsv", log);
        // The keep message appears once, even though both the quit and process-exit paths run.
        Assert.Equal(1, Count(log, "DeleteProtocol이 false이므로 번역 파일을 남겨둡니다."));
        Assert.DoesNotContain("제거 완료", log);
        var kept = Directory.GetFiles(Localizations(game)).Select(Path.GetFileName);
        Assert.Equal(TargetFiles.Where(f => f != "HUD.tsv").OrderBy(f => f), kept.OrderBy(f => f));
    }

    [Fact]
    public void MainMenuNoticeComesOnceAndClosesOnConfirmOrSceneChange()
    {
        string game = Game();
        // Level shows no notice. Main opens it, and the mouse sets where its cursor tip is drawn.
        // The click closes it, and returning to MainMenu does not bring it back, so it is listed
        // only once.
        string log = Run(game, "scene Level\nshow\nscene Main\nmouse 100 200\nshow\nclick ConfirmButton\nshow\nscene MainMenu\nshow\n");
        Assert.Equal(1, Count(log, "RPKP_NoticeCanvas (order 1)\n"));
        Assert.Contains("  Panel (0, 0)\n    Text (0, -44) \"RPKP 안내\"\n    Text (0, 0) \"공식 REPO의", log);
        Assert.Contains("    ConfirmButton (0, 52)\n      Text (0, 0) \"확인\"\n", log);
        // The tip at the pointer: the screen point less the centre of a 1920x1080 screen
        Assert.Contains("  Cursor (-860, -340)\n", log);

        // Leaving Main for Level before show leaves no notice in the tree.
        log = Run(game, "scene Main\nscene Level\nshow\n");
        Assert.DoesNotContain("RPKP_NoticeCanvas", log);
    }
}
