/*
 * Checks the theme manager resolved from dependency configuration against the shared tenant
 * database: reading stored layouts, details views, display modes, images and themes, saving a
 * theme and then changing it, the display mode lifecycle, and background image files written to
 * disk. Requests carry tenant 1's identity unless a test passes tenant 2 to check separation.
 * Nothing here clears rows between tests, so the read checks use Contains rather than exact
 * counts.
 */
namespace Ellano.Tests
{
    using System.IO;
    using System.Linq;
    using Ellano.Dependency;
    using Ellano.Platform.Data;
    using Ellano.Platform.Themes.Managers;
    using Xunit;
    using Requests = Ellano.Platform.Themes.Requests;

    public class ThemeManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test resolves its own manager.
        /// </summary>
        private readonly IThemeManager manager = DependencyConfig.Resolve<IThemeManager>();

        private static SelectRequest Select(long tenantId = 1)
        {
            return new SelectRequest { Identity = TestDb.Identity(tenantId) };
        }

        private static ActionRequest Action(long tenantId = 1)
        {
            return new ActionRequest { Identity = TestDb.Identity(tenantId) };
        }

        private static Requests.DisplayMode Mode(string name, long id = 0)
        {
            return new Requests.DisplayMode { DisplayModeId = id, DisplayModeName = name, PrimaryColor = "#111", SecondaryColor = "#222" };
        }

        [Fact]
        public void ReadsWhatWasStored()
        {
            // Seeds a default image with tenant id 0 and one owned by tenant 2; the image list
            // below must hold the default and tenant 1's own image but not tenant 2's.
            TestDb.Run(TestDb.TenantDb, "insert into EllanoThemes_Layouts (LayoutName) values ('Wide'); insert into EllanoThemes_DetailsViews (DetailsViewName) values ('Cards');"
                + "insert into EllanoThemes_BackgroundImages (Thumbnail, IsDefault, tenantid) values ('default.png', 1, 0), ('other-tenant.png', 0, 2)");
            var mode = manager.SaveDisplayMode(Action(), Mode("Dusk")).Result;
            var own = manager.SaveBackgroundImage(Action(), new Requests.BackgroundImage { FileData = new Ellano.Helpers.FileHelper.Requests.File { FileName = "own.png", Content = new byte[] { 1 } } }).Result;
            // Saved as tenant 2 so that GetTheme and GetLayoutBuilderInfo for tenant 2 read it
            // back; the response itself is not checked.
            manager.SaveTheme(Action(2), new Requests.Theme { LayoutId = 1, DetailsViewId = 1, DisplayModeId = mode.DisplayModeId, TenantId = 2, Thumbnail = "t2.png" });

            Assert.Contains(manager.GetLayoutDetails(Select()).Result, l => l.LayoutName == "Wide");
            Assert.Contains(manager.GetDetailsViewData(Select()).Result, d => d.DetailsViewName == "Cards");
            Assert.Contains(manager.GetDisplayModesList(Select()).Result, m => m.DisplayModeName == "Dusk");
            Assert.Equal("#111", manager.GetDisplayMode(Select(), mode.DisplayModeId).Result.PrimaryColor);
            var images = manager.GetBackgroundImages(Select()).Result.Select(i => i.Thumbnail).ToList();
            Assert.Contains("default.png", images);
            Assert.Contains(own.Thumbnail, images);
            Assert.DoesNotContain("other-tenant.png", images);
            Assert.Equal(own.Thumbnail, manager.GetBackgroundImageById(Select(), own.BackgroundImageId).Result.Thumbnail);
            Assert.Equal("t2.png", manager.GetTheme(Select(2)).Result.Thumbnail);
            // Serialising to JSON lets the test read the result by the property names CurrentTheme
            // and DisplayModes.
            var info = System.Text.Json.JsonSerializer.SerializeToElement(manager.GetLayoutBuilderInfo(Select(2)).Result);
            Assert.Equal("t2.png", info.GetProperty("CurrentTheme").GetProperty("Thumbnail").GetString());
            Assert.Contains(info.GetProperty("DisplayModes").EnumerateArray(), m => m.GetProperty("DisplayModeName").GetString() == "Dusk");
        }

        [Fact]
        public void SavesThemeNewThenChangedWithItsDisplayModes()
        {
            var saved = manager.SaveTheme(Action(), new Requests.Theme { LayoutId = 1, DetailsViewId = 1, TenantId = 1, Thumbnail = "first.png" });
            Assert.Equal(ResponseStatus.Success, saved.Status);
            var theme = manager.GetTheme(Select()).Result;
            Assert.Equal("first.png", theme.Thumbnail);

            // Passing the existing ThemeId turns the save into an update of that theme, and the
            // nested display modes are stored with it.
            var changed = manager.SaveTheme(Action(), new Requests.Theme
            {
                ThemeId = theme.ThemeId, LayoutId = 2, DetailsViewId = 3, TenantId = 1, Thumbnail = "second.png",
                DisplayModes = { Mode("Theme Light"), Mode("Theme Dark") }
            });
            Assert.Equal(ResponseStatus.Success, changed.Status);
            var again = manager.GetTheme(Select()).Result;
            Assert.Equal(theme.ThemeId, again.ThemeId);
            Assert.Equal(3, again.DetailsViewId);
            Assert.Equal("second.png", again.Thumbnail);
            var modes = manager.GetDisplayModesList(Select()).Result.Select(m => m.DisplayModeName).ToList();
            Assert.Contains("Theme Light", modes);
            Assert.Contains("Theme Dark", modes);
        }

        [Fact]
        public void SavesChangesAndDeletesDisplayMode()
        {
            var created = manager.SaveDisplayMode(Action(), Mode("Morning"));
            Assert.Equal(ResponseStatus.Success, created.Status);
            var id = created.Result.DisplayModeId;
            // Passing the created id updates that same mode instead of adding a new one.
            var changed = manager.SaveDisplayMode(Action(), Mode("Evening", id));
            Assert.Equal("Evening", changed.Result.DisplayModeName);
            Assert.Equal(id, changed.Result.DisplayModeId);

            Assert.Equal(ResponseStatus.Success, manager.DeleteDisplayMode(Action(), new Requests.DisplayMode { DisplayModeId = id }).Status);
            // After deletion the lookup succeeds with a null result.
            Assert.Null(manager.GetDisplayMode(Select(), id).Result);
        }

        [Fact]
        public void SavesBackgroundImageFileUnderTenantsThenDeletesIt()
        {
            var saved = manager.SaveBackgroundImage(Action(), new Requests.BackgroundImage
            {
                FileData = new Ellano.Helpers.FileHelper.Requests.File { FileName = "sky.png", Content = new byte[] { 1, 2, 3 } }
            });
            Assert.Equal(ResponseStatus.Success, saved.Status);
            var path = saved.Result.Thumbnail;
            // The stored thumbnail is a relative path under tenants/1, read here from the working
            // directory.
            Assert.StartsWith(Path.Combine("tenants", "1"), path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            // Saving with only the id and no file data keeps the existing thumbnail path.
            Assert.Equal(path, manager.SaveBackgroundImage(Action(), new Requests.BackgroundImage { BackgroundImageId = saved.Result.BackgroundImageId }).Result.Thumbnail);

            // The trigger aborts every delete on the table, so the manager reports Error and the
            // file stays on disk.
            TestDb.Run(TestDb.TenantDb, "create trigger KeptImage before delete on EllanoThemes_BackgroundImages begin select raise(abort, 'kept'); end");
            Assert.Equal(ResponseStatus.Error, manager.DeleteBackgroundImage(Action(), new Requests.BackgroundImage { BackgroundImageId = saved.Result.BackgroundImageId }).Status);
            TestDb.Run(TestDb.TenantDb, "drop trigger KeptImage");
            Assert.True(File.Exists(path));
            // With the trigger dropped, the row delete succeeds and the file is removed too.
            var deleted = manager.DeleteBackgroundImage(Action(), new Requests.BackgroundImage { BackgroundImageId = saved.Result.BackgroundImageId });
            Assert.Equal(ResponseStatus.Success, deleted.Status);
            Assert.False(File.Exists(path));
            Assert.Null(manager.GetBackgroundImageById(Select(), saved.Result.BackgroundImageId).Result);
        }
    }
}
