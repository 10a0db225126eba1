/*
 * Runs Program.Run end to end on fresh copies made by Game and checks its report text. Some tests
 * first edit a copy with Mono.Cecil, removing an assembly, a type or methods, to drive the
 * missing-input paths. The last test then reopens the patched file to check what was written.
 * Count tallies report lines by their label.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Cecil;

namespace Polyfill.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Anchoring on two leading spaces keeps labels apart: "  not bridged: X" fails "^
        /// bridged:" because "not" follows the spaces.
        /// </summary>
        static int Count(string report, string what) => Regex.Matches(report, "^  " + what + ":", RegexOptions.Multiline).Count;

        [Fact]
        public void FirstRunBridgesEveryMemberAndASecondAddsNothing()
        {
            var game = new Game();
            var first = game.Run();
            Assert.Contains("0.4.6f13 -> 0.4.7f5 (held) (from 0.4.7f5, verified to 0.4.7f12)", first);
            Assert.Contains("0.4.7f12 -> 0.4.8f3 (from 0.4.8f3, verified to 0.4.8f4)", first);
            // An untouched copy yields 57 bridged lines.
            Assert.Equal(57, Count(first, "bridged"));
            // Saved so the second run can be shown to leave the file byte-for-byte unchanged.
            var bytes = File.ReadAllBytes(Path.Combine(game.Folder, "Assembly-CSharp.dll"));

            var second = game.Run();
            // The second run finds all 57 members already present and writes nothing new.
            Assert.Equal(57, Count(second, "already there"));
            Assert.Equal(0, Count(second, "bridged"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(game.Folder, "Assembly-CSharp.dll")));
        }

        [Fact]
        public void AMissingAssemblyOrTypeIsReportedAndSkipped()
        {
            var game = new Game();
            File.Delete(Path.Combine(game.Folder, "Il2CppScheduleOne.Core.dll"));
            var path = Path.Combine(game.Folder, "Assembly-CSharp.dll");
            // ReadWrite lets Write save the edited module back to the same path.
            using (var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true }))
            {
                module.Types.Remove(module.GetType("Il2CppScheduleOne.Quests.Quest"));
                module.Write();
            }

            var report = game.Run();
            Assert.Contains("not found: Il2CppScheduleOne.Core Il2CppScheduleOne.Core.Items.Framework.BaseItemDefinition.set_Name", report);
            Assert.Contains("not found: Assembly-CSharp Il2CppScheduleOne.Quests.Quest.GetQuestTitle", report);
            // Members in unaffected types are still bridged despite the two missing inputs.
            Assert.Contains("bridged: Il2CppScheduleOne.Effects.Effect.set_Name", report);
        }

        [Fact]
        public void AMissingTargetLeavesItsBridgeNotBridgedAndNothingHalfBuilt()
        {
            var game = new Game();
            var path = Path.Combine(game.Folder, "Assembly-CSharp.dll");
            using (var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true }))
            {
                var eyes = module.GetType("Il2CppScheduleOne.AvatarFramework.EyeController");
                // Removing Blink and LogWarning takes away targets that some bridges depend on.
                eyes.Methods.Remove(eyes.Methods.Single(m => m.Name == "Blink"));
                var console = module.GetType("Il2CppScheduleOne.Console");
                console.Methods.Remove(console.Methods.Single(m => m.Name == "LogWarning"));
                module.Write();
            }

            var report = game.Run();
            Assert.Contains("not bridged: Il2CppScheduleOne.AvatarFramework.EyeController.ForceBlink", report);
            Assert.Contains("not bridged: Il2CppScheduleOne.Persistence.LoadManager.ExitToMenu", report);
            Assert.Contains("not bridged: Il2CppScheduleOne.Networking.ILobbyService.GetLobbyData", report);
            // Fewer than 57 lines are now labelled bridged, because the affected bridges are
            // reported as not bridged instead.
            Assert.Equal(52, Count(report, "bridged"));
            using (var module = ModuleDefinition.ReadModule(path))
            {
                // Reopening the file checks that a failed bridge leaves nothing behind: ForceBlink
                // is absent and ExitToMenu appears only once.
                Assert.DoesNotContain(module.GetType("Il2CppScheduleOne.AvatarFramework.EyeController").Methods, m => m.Name == "ForceBlink");
                Assert.Single(module.GetType("Il2CppScheduleOne.Persistence.LoadManager").Methods, m => m.Name == "ExitToMenu");
                var service = module.GetType("Il2CppScheduleOne.Networking.ILobbyService");
                // ILobbyService gains no LobbyData methods and no fields.
                Assert.DoesNotContain(service.Methods, m => m.Name.EndsWith("LobbyData"));
                Assert.Empty(service.Fields);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("/no/such/folder")]
        public void WithoutAFolderItPrintsUsageAndFails(string folder)
        {
            var error = new StringWriter();
            // An empty argument list and a folder that does not exist must both return 2 and write
            // usage to the error writer.
            Assert.Equal(2, Program.Run(folder == null ? new string[0] : new[] { folder }, TextWriter.Null, error));
            Assert.StartsWith("usage:", error.ToString());
        }
    }
}
