/*
 * Holds a scenario's settings: biomes, size limit, start setup, rule set and resource
 * configuration. The constructor sets only the biome list and the start state.
 */
using System.Collections.Generic;

public class Scenario
{
	public string localizationKey;
	public string description;

	public Biome primaryBiome;
	public List<Biome> availableBiomes;

	public bool creativeMode;

	public MapSizeType sizeLimit;

	public StartState startState;
	public StartConditions startConditions;

	public RuleSet ruleSet;
	public ResourceConfig resourceConfig;
    public bool overrideCraftingCosts;

    public Scenario()
    {
        availableBiomes = new List<Biome>();
        startState = StartState.Default;
    }
}
