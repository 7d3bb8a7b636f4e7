-- The dictionary database that the stand-in server offers. The tables and columns are those of
-- Item.cs, read by WordContext and the queries of Dictionary.xaml.cs. Raise user_version to make
-- the server offer an update.
PRAGMA user_version = 1;

CREATE TABLE lexicalentry (
    id TEXT PRIMARY KEY,
    writtenForm TEXT NOT NULL,
    partOfSpeech TEXT NOT NULL,
    wordRoot TEXT NOT NULL,
    pronunciation TEXT NOT NULL
);

CREATE TABLE synset (
    id TEXT PRIMARY KEY,
    baseConcept TEXT NOT NULL,
    definition TEXT NOT NULL
);

CREATE TABLE sense (
    id TEXT PRIMARY KEY,
    synsetid TEXT NOT NULL REFERENCES synset (id),
    lexicalEntryId TEXT NOT NULL REFERENCES lexicalentry (id)
);

-- Every synset has at least one statement row: the definition query joins statement.
CREATE TABLE statement (
    id INTEGER PRIMARY KEY,
    example TEXT NOT NULL,
    synsetId TEXT NOT NULL REFERENCES synset (id)
);

INSERT INTO lexicalentry (id, writtenForm, partOfSpeech, wordRoot, pronunciation) VALUES
    ('L1', 'ទឹក', 'ន', '', 'ទឹក'),
    ('L2', 'ផ្ទះ', 'ន', '', 'ផ្ទះ'),
    ('L3', 'សៀវភៅ', 'ន', '', 'សៀវ-ភៅ'),
    ('L4', 'រៀន', 'កិ', '', 'រៀន'),
    ('L5', 'ញ៉ាំ', 'កិ', '', 'ញ៉ាំ'),
    ('L6', 'ល្អ', 'គុ', '', 'ល្អ');

INSERT INTO synset (id, baseConcept, definition) VALUES
    ('S1', 'ទឹក', 'វត្ថុរាវថ្លា គ្មានពណ៌ គ្មានក្លិន ដែលមនុស្ស សត្វ និងរុក្ខជាតិត្រូវការដើម្បីរស់'),
    ('S2', 'ទឹក', 'វត្ថុរាវដែលចេញពីផ្លែឈើ ឬពីរបស់ផ្សេងៗ'),
    ('S3', 'ផ្ទះ', 'សំណង់សម្រាប់មនុស្សរស់នៅ'),
    ('S4', 'សៀវភៅ', 'ក្រដាសច្រើនសន្លឹកដែលគេភ្ជាប់គ្នា ហើយមានសរសេរ ឬបោះពុម្ពអក្សរ'),
    ('S5', 'រៀន', 'ខិតខំស្វែងយល់ និងចងចាំចំណេះដឹង'),
    ('S6', 'ញ៉ាំ', 'បរិភោគអាហារ'),
    ('S7', 'ល្អ', 'ដែលគួរឲ្យពេញចិត្ត មិនអាក្រក់');

INSERT INTO sense (id, synsetid, lexicalEntryId) VALUES
    ('N1', 'S1', 'L1'),
    ('N2', 'S2', 'L1'),
    ('N3', 'S3', 'L2'),
    ('N4', 'S4', 'L3'),
    ('N5', 'S5', 'L4'),
    ('N6', 'S6', 'L5'),
    ('N7', 'S7', 'L6');

INSERT INTO statement (id, example, synsetId) VALUES
    (1, 'ខ្ញុំផឹកទឹកមួយកែវ។', 'S1'),
    (2, 'ទឹកក្រូច', 'S2'),
    (3, 'គាត់សង់ផ្ទះថ្មីមួយ។', 'S3'),
    (4, 'ខ្ញុំអានសៀវភៅរាល់យប់។', 'S4'),
    (5, 'ក្មេងៗរៀននៅសាលា។', 'S5'),
    (6, 'យើងញ៉ាំបាយជាមួយគ្នា។', 'S6'),
    (7, 'សៀវភៅនេះល្អណាស់។', 'S7');
