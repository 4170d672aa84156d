/*
 * Relic portrait widget: it sets the relic texture type before base Awake runs, then loads the
 * relic's UI icon.
 */
using GolemArcana;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class RelicPortraitWidgetV7 : GenericPortraitWidgetV7
{
  protected override void Awake()
  {
    this.type = TextureManager.TextureType.RelicPortrait;
    base.Awake();
  }

  public void SetData(Relic relic)
  {
    this.GetTexture(relic.uiRep.icon);
  }
}
