-- Tables of MySQLDatabaseHandler, with the columns its queries use.
-- Load into the handler's database, e.g.: mysql unet_mmorpg < MySQLDatabaseSchema.sql

CREATE TABLE IF NOT EXISTS players (
    playerId VARCHAR(64) NOT NULL,
    username VARCHAR(255) NOT NULL DEFAULT '',
    password VARCHAR(255) NOT NULL DEFAULT '',
    loginToken VARCHAR(64) NOT NULL DEFAULT '',
    selectedCharacterId VARCHAR(64) NOT NULL DEFAULT '',
    updatedAt TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (playerId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS characters (
    characterId VARCHAR(64) NOT NULL,
    playerId VARCHAR(64) NOT NULL DEFAULT '',
    dataName VARCHAR(255) NOT NULL DEFAULT '',
    characterName VARCHAR(255) NOT NULL DEFAULT '',
    level INT NOT NULL DEFAULT 1,
    exp INT NOT NULL DEFAULT 0,
    addStr INT NOT NULL DEFAULT 0,
    addAgi INT NOT NULL DEFAULT 0,
    addInt INT NOT NULL DEFAULT 0,
    statusPoint INT NOT NULL DEFAULT 0,
    skillPoint INT NOT NULL DEFAULT 0,
    currentHp INT NOT NULL DEFAULT 0,
    currentMana INT NOT NULL DEFAULT 0,
    currentFood INT NOT NULL DEFAULT 0,
    currentWater INT NOT NULL DEFAULT 0,
    money INT NOT NULL DEFAULT 0,
    currentMap VARCHAR(255) NOT NULL DEFAULT '',
    currentPositionX FLOAT NOT NULL DEFAULT 0,
    currentPositionY FLOAT NOT NULL DEFAULT 0,
    currentPositionZ FLOAT NOT NULL DEFAULT 0,
    respawnMap VARCHAR(255) NOT NULL DEFAULT '',
    respawnPositionX FLOAT NOT NULL DEFAULT 0,
    respawnPositionY FLOAT NOT NULL DEFAULT 0,
    respawnPositionZ FLOAT NOT NULL DEFAULT 0,
    isSetRespawnPosition SMALLINT NOT NULL DEFAULT 0,
    isCharacterSpawnedOnce SMALLINT NOT NULL DEFAULT 0,
    updatedAt TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (characterId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS character_skill_levels (
    listId INT NOT NULL AUTO_INCREMENT,
    characterId VARCHAR(64) NOT NULL DEFAULT '',
    dataName VARCHAR(255) NOT NULL DEFAULT '',
    level INT NOT NULL DEFAULT 0,
    PRIMARY KEY (listId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS character_inventory (
    itemId VARCHAR(64) NOT NULL,
    playerId VARCHAR(64) NOT NULL DEFAULT '',
    characterId VARCHAR(64) NOT NULL DEFAULT '',
    dataName VARCHAR(255) NOT NULL DEFAULT '',
    level INT NOT NULL DEFAULT 0,
    amount INT NOT NULL DEFAULT 0,
    equippedPosition INT NOT NULL DEFAULT 0,
    updatedAt TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (itemId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS character_quests (
    listId INT NOT NULL AUTO_INCREMENT,
    characterId VARCHAR(64) NOT NULL DEFAULT '',
    dataName VARCHAR(255) NOT NULL DEFAULT '',
    clearCount INT NOT NULL DEFAULT 0,
    currentProgresses VARCHAR(1024) NOT NULL DEFAULT '',
    isClear SMALLINT NOT NULL DEFAULT 0,
    PRIMARY KEY (listId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS character_hotkeys (
    listId INT NOT NULL AUTO_INCREMENT,
    keyId VARCHAR(255) NOT NULL DEFAULT '',
    characterId VARCHAR(64) NOT NULL DEFAULT '',
    activatePotionItemDataName VARCHAR(255) NOT NULL DEFAULT '',
    activateEquipmentItemId VARCHAR(64) NOT NULL DEFAULT '',
    activateSkillDataName VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (listId)
) DEFAULT CHARSET=utf8mb4;
