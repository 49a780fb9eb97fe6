/*
 * Boots the app against the content server and waits for the UI to settle in the Intro state. It
 * then expects the element root to hold only the instantiated Intro view, and the loaded identity
 * to carry the brand "Demo".
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
  [Fact]
  public void TheSceneBootsToTheMenuWithTheIntroViewLoaded()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "Intro" && !UIManager.Transitioning, 20f), "UI state " + UIManager.CurrentState);
      var root = GameObject.Find(ViewTransition.default_element_root_name);
      Assert.Equal(new[] { "Intro(Clone)" }, root.transform.Cast<Transform>().Select(c => c.name).ToArray());
      Assert.Equal("Demo", ConfigurationManager.CurrentIdentity.AppBrand);
    }
  }
}
