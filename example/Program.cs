// Plays the host's part: starts the game with the plugin, as BepInEx does, and prints each chest
// piece that the hammer now holds. "-nographics" starts a headless server.
using System;
using System.IO;
using System.Linq;
using Host;
using Jotunn.Managers;

GameHost.Start(typeof(PersonalChestHeeler.Plugin).Assembly, Directory.GetCurrentDirectory(), args);
foreach (Piece piece in GameHost.HammerPieces())
{
    Container container = piece.GetComponent<Container>()!;
    string station = piece.m_craftingStation ? piece.m_craftingStation!.name : "none";
    string requirements = string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem?.name} x{r.m_amount}"));
    Console.WriteLine($"{LocalizationManager.Instance.GetLocalization().TryTranslate(piece.m_name)} [{piece.m_category}] " +
        $"{container.m_width}x{container.m_height}, health {piece.GetComponent<WearNTear>()!.m_health}, station {station}: {requirements}");
}
