/*
 * Records a match outcome: the absolute or ordinary victor, and the armies that drew, lost or
 * conceded. One of the three Init methods fills these lists and then marks the result Valid. Any
 * army whose battle state is abandon or withdraw is filed under ConcedeArmies instead of draw or
 * lose. GetStatusString turns an army into a localized label, checking the categories in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZENVORIA.Logging;
using GolemArcana;

[Serializable]
public class EndGameResult
{
    /// <summary>
    /// All lists start empty and Valid stays false until an Init method finishes.
    /// </summary>
    public EndGameResult()
    {
        AllParticipants = new List<Army>();
        DrawArmies = new List<Army>();
        LoseArmies = new List<Army>();
        ConcedeArmies = new List<Army>();
        Valid = false;
    }

    private static ILog log = Logger.GetLogger("EndGameResult");
    public List<Army> AllParticipants { get; private set; }
    public Army AbsoluteVictoryArmy { get; private set; }
    public Army VictoryArmy { get; private set; }
    public List<Army> DrawArmies { get; private set; }
    public List<Army> LoseArmies { get; private set; }
    public List<Army> ConcedeArmies { get; private set; }
    public bool TotalDraw { get; private set; }
    /// <summary>
    /// The first matching category wins, checked as absolute victory, victory, draw, loss, then
    /// concede.
    /// </summary>
    public string GetStatusString(Army army)
    {
        if(army == AbsoluteVictoryArmy)
        {
            return Localize.Strings.T("Absolute Victory!");
        }
        if (army == VictoryArmy)
        {
            return Localize.Strings.T("Victory!");
        }
        if (DrawArmies.Contains(army))
        {
            return Localize.Strings.T("Draw");
        }
        if (LoseArmies.Contains(army))
        {
            return Localize.Strings.T("Lost");
        }
        if (ConcedeArmies.Contains(army))
        {
            return Localize.Strings.T("Conceded");
        }
        return Localize.Strings.T("Unknown Army");
    }
    public bool Valid { get; private set; }
    
    /// <summary>
    /// Every participant that did not abandon or withdraw becomes a draw, and no army is recorded
    /// as losing.
    /// </summary>
    public void InitTotalDraw(List<Army> allParticipants)
    {
        TotalDraw = true;
        this.AllParticipants.AddRange(allParticipants);
        DrawArmies.AddRange(allParticipants);
        DrawArmies.RemoveAll((Army army) =>
        {
            return TreatArmyAsConcede(army);
        });
        ConcedeArmies.AddRange(allParticipants);
        ConcedeArmies.RemoveAll((Army army) =>
        {
            return !TreatArmyAsConcede(army);
        });
        InitDone();
    }
    /// <summary>
    /// The draw list is taken as given; losers are the remaining participants that neither drew nor
    /// conceded. With A, B and C, where A and B draw and C withdrew, C lands only in ConcedeArmies.
    /// </summary>
    public void InitDraw(List<Army> allParticipants, List<Army> drawArmies)
    {
        AllParticipants.AddRange(allParticipants);
        DrawArmies.AddRange(drawArmies);
        LoseArmies.AddRange(allParticipants);
        LoseArmies.RemoveAll((Army army) =>
        {
            return TreatArmyAsConcede(army) || drawArmies.Contains(army);
        });
        ConcedeArmies.AddRange(allParticipants);
        ConcedeArmies.RemoveAll((Army army) =>
        {
            return !TreatArmyAsConcede(army);
        });
        InitDone();
    }
    public void InitVictory(List<Army> allParticipants, Army absoluteVictorArmy, Army victorArmy)
    {
        // Exactly one of the two victors must be non-null; otherwise an error is logged and the
        // result falls back to a total draw.
        if(absoluteVictorArmy == null && victorArmy == null)
        {
            log.Error("did you mean to create end game result with another function?");
            InitTotalDraw(allParticipants);
            return;
        }
        else if(absoluteVictorArmy != null && victorArmy != null)
        {
            log.Error("cannot have a victor and absolute victor");
            InitTotalDraw(allParticipants);
            return;
        }
        AllParticipants.AddRange(allParticipants);
        AbsoluteVictoryArmy = absoluteVictorArmy;
        VictoryArmy = victorArmy;
        LoseArmies.AddRange(allParticipants);
        LoseArmies.RemoveAll((Army army) =>
        {
            return army == victorArmy || army == absoluteVictorArmy || TreatArmyAsConcede(army);
        });
        ConcedeArmies.AddRange(allParticipants);
        ConcedeArmies.RemoveAll((Army army) =>
        {
            return !TreatArmyAsConcede(army);
        });
        InitDone();
    }
    /// <summary>
    /// Debug form; with no victor the first field reads "|AbsoluteVictor = NONE:NONE|".
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<");
        sb.Append("|AbsoluteVictor = "+GetArmyInformation(AbsoluteVictoryArmy)+ "|, ");
        sb.Append("|Victor = " + GetArmyInformation(VictoryArmy) + "|, ");
        sb.Append("|Draw = " + GetArmyInformation(DrawArmies) + "|, ");
        sb.Append("|Lose = " + GetArmyInformation(LoseArmies) + "|, ");
        sb.Append("|Concede = " + GetArmyInformation(ConcedeArmies) + "| ");
        sb.Append(">");
        return sb.ToString();
    }

    //Defines whether the army should be tagged as Draw, Lose or Concede at the end of the match
    private bool TreatArmyAsConcede(Army army)
    {
        return (army.BattleState == Army.ArmyBattleState.ArmyBattleState_Abandon || army.BattleState == Army.ArmyBattleState.ArmyBattleState_Withdraw);
    }
    private string GetArmyInformation(Army army)
    {
        if(army == null)
        {
            return "NONE:NONE";
        }
        else
        {
            return army.PlayerNumber + "|" + army.ArmyName;
        }
    }
    private string GetArmyInformation(List<Army> armies)
    {
        if (armies == null)
        {
            return "NONE|NONE";
        }
        else
        {
            StringBuilder sb = new StringBuilder();
            // Every army is followed by ", ", including the last one.
            for(int i=0;i<armies.Count;i++)
            {
                sb.Append(GetArmyInformation(armies[i]) + ", ");
            }
            return sb.ToString();
        }
    }
    
    private void InitDone()
    {
        Valid = true;
    }
}
