/*
 * Loads and saves the player's settings together with a lasting player id. load reads settings.txt
 * when it exists, then creates and saves a new random id if none was read, so the file is written
 * on first launch; save rewrites every key each time.
 */
using System;
using System.IO;

// The player's settings, kept as name=value lines in the profile folder.
public class Settings
{
    Guid id;
    public NetUid playerId => new NetUid(id);
    public string playerName = "";
    public string lastServerAddress = "";
    public bool disableSteam = false;

    static string path => Path.Join(Constants.profileFolder, "settings.txt");

    public void load()
    {
        if (File.Exists(path))
        {
            foreach (var line in File.ReadAllLines(path))
            {
                // Splitting at the first '=' only lets a value contain '='; lines with unknown
                // keys are ignored.
                var parts = line.Split('=', 2);
                switch (parts[0])
                {
                    case "playerId": id = Guid.Parse(parts[1]); break;
                    case "playerName": playerName = parts[1]; break;
                    case "lastServerAddress": lastServerAddress = parts[1]; break;
                    case "disableSteam": disableSteam = bool.Parse(parts[1]); break;
                }
            }
        }
        // Guid.Empty also covers a file without a playerId line, giving that player a fresh id.
        if (id == Guid.Empty)
        {
            id = Guid.NewGuid();
            save();
        }
    }

    public void save()
    {
        Directory.CreateDirectory(Constants.profileFolder);
        File.WriteAllLines(path, new[] {
            "playerId=" + id,
            "playerName=" + playerName,
            "lastServerAddress=" + lastServerAddress,
            "disableSteam=" + disableSteam,
        });
    }
}
