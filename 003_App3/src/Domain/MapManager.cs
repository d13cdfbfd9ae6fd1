using GLRendering.GLComponents;
using App3.sqlite;
using App3.Domain.DB;
using GLRendering.GLComponents.Interfaces;
using App3.Serializable;

namespace App3.Domain
{
    /// <summary>
    /// Slope and lift types; used as dictionary keys to share logo images.
    /// </summary>
    public enum Percorso { PISTANERA, PISTAROSSA, PISTABLUE, FUNIVIA, SEGGIOVIA, SKYLIFT, RACCORDO , USERPATH,
        // The same kinds under the names the device code uses: lifts (left out of the piste texture) and pistes.
        Risalita = FUNIVIA, Agonistica = PISTANERA, Pista = PISTAROSSA, Risalitanonagonistica = SEGGIOVIA, Avvistamento = SKYLIFT, Ascensore = FUNIVIA,
        Blu = PISTABLUE, Rosso = PISTAROSSA, Nero = PISTANERA, Funivia = FUNIVIA, Seggiovia = SEGGIOVIA, Skilift = SKYLIFT }
    /// <summary>
    /// The numeric values are stored in the database and sent in URLs, so reordering breaks them.
    /// </summary>
    public enum COUNTRY {ITALY,NEWZELAND, AUSTRALIA, SWISS,AUSTRIA,FRANCE,GERMANY,SPAIN,USA, ENGLAND,NORWAY,SWEDEN }

}
