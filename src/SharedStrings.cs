namespace TELTATRO.CatapultD2HImportKit {
  /// <summary>
  /// Holds shared UI text; each property returns localized text.
  /// </summary>
  public abstract class SharedStrings {
    // start string constants

    public static string MyProjects {
      get {
        // "My Projects" is the fallback text for entry 65.
        return (S.Get(65, "My Projects"));
      }
    }

    public static string DialogCancel {
      get {
        // "Cancel" is the fallback text for entry 9.
        return (S.Get(9, "Cancel"));
      }
    }

    // end string constants
  }
}
