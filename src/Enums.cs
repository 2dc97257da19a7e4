public enum Relation {Ally, Enemy, Unknown}

// In this order: detection only raises a unit's visibility.
public enum Visibility {Invisible, Unknown, Visible}

public enum ClassType {Ship, Aircraft, Missile}

public enum FuelType {Diesel, Kerosene, Propellant}

public enum LoadingState {None, BeingPrepared, BeingLoaded, ReadyToLaunch, BeingFired, BeingStored}

public enum LaunchingTechnique {None}

public enum MissileTechnique {None, SeaSkimming}

public enum Terrain {Sea, Land}
