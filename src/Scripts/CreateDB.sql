-- 建库脚本：SQLiteDBService.InitializeDB 在新建数据库文件时执行一次
CREATE TABLE test_product (
    id            INTEGER PRIMARY KEY,
    serial_number TEXT NOT NULL UNIQUE
);

CREATE TABLE test_data (
    id             INTEGER PRIMARY KEY,
    guid_id        TEXT NOT NULL,
    product_id     INTEGER NOT NULL REFERENCES test_product(id),
    start_time     DATETIME,
    test_time      INTEGER,
    test_result    TEXT,
    station_number TEXT
);

CREATE TABLE test_data_detail (
    id           INTEGER PRIMARY KEY,
    test_data_id INTEGER NOT NULL REFERENCES test_data(id),
    test_number  INTEGER,
    test_time    INTEGER,
    test_item    TEXT,
    lower_limit  TEXT,
    upper_limit  TEXT,
    value_unit   TEXT,
    test_value   TEXT,
    test_result  TEXT
);

CREATE TABLE upload_queue (
    id           INTEGER PRIMARY KEY,
    product_id   INTEGER NOT NULL REFERENCES test_product(id),
    test_data_id INTEGER NOT NULL REFERENCES test_data(id),
    create_time  DATETIME
);

CREATE TABLE upload_result (
    id           INTEGER PRIMARY KEY,
    product_id   INTEGER NOT NULL REFERENCES test_product(id),
    test_data_id INTEGER NOT NULL REFERENCES test_data(id),
    upload_time  DATETIME
);
