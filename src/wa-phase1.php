<?php
/*
 * OpenCart migration bridge. Upload it beside the shop's index.php and config.php; the migration toolkit then reads
 * the shop through it. Every request is a POST of a JSON object with the shop's key in the X-ZENDATRA-Migration-Token
 * header, and every answer is JSON with "ok":
 *   {"action":"ping"}                                      -> {"ok":true,"storeVersion":...,"system":...,...}
 *   {"action":"query","sql":"SELECT ...","params":{...}}   -> {"ok":true,"rows":[{column:value,...},...]}
 *   {"action":"file","area":"image"|"download","path":"catalog/a.png","probe":false}
 *                                                         -> the file's bytes; {"ok":true,"size":n} when probe is true
 * A wrong key is answered 401, a missing file 404, an error {"ok":false,"error":...,"code":...}.
 * Only single SELECT or SHOW statements are run, read-only, with the values bound through PDO.
 */
$key = '__WA_MIGRATION_TOKEN__';
ini_set('display_errors', '0');

function reply($status, $data)
{
    http_response_code($status);
    header('Content-Type: application/json; charset=utf-8');
    echo json_encode($data, JSON_UNESCAPED_SLASHES | JSON_UNESCAPED_UNICODE | JSON_INVALID_UTF8_SUBSTITUTE);
    exit;
}

$given = isset($_SERVER['HTTP_X_ZENDATRA_MIGRATION_TOKEN']) ? (string)$_SERVER['HTTP_X_ZENDATRA_MIGRATION_TOKEN'] : '';
if (strlen($key) < 32 || !hash_equals($key, $given)) {
    reply(401, ['ok' => false, 'error' => 'The key does not match.']);
}
if ($_SERVER['REQUEST_METHOD'] !== 'POST') {
    reply(405, ['ok' => false, 'error' => 'Only POST requests are answered.']);
}
$request = json_decode((string)file_get_contents('php://input'), true);
if (!is_array($request)) {
    reply(400, ['ok' => false, 'error' => 'The request is not a JSON object.']);
}
if (!is_file(__DIR__ . '/config.php')) {
    reply(500, ['ok' => false, 'error' => 'OpenCart could not load its configuration: config.php is not beside the bridge.']);
}
require_once __DIR__ . '/config.php';

$action = isset($request['action']) ? (string)$request['action'] : '';

if ($action === 'file') {
    $root = (isset($request['area']) && $request['area'] === 'download') ? DIR_DOWNLOAD : DIR_IMAGE;
    $base = realpath($root);
    $path = realpath(rtrim($root, '/\\') . '/' . ltrim(str_replace('\\', '/', (string)($request['path'] ?? '')), '/'));
    if ($base === false || $path === false || strpos($path, $base . DIRECTORY_SEPARATOR) !== 0 || !is_file($path)) {
        reply(404, ['ok' => false, 'error' => 'Not here.']);
    }
    if (!empty($request['probe'])) {
        reply(200, ['ok' => true, 'size' => filesize($path)]);
    }
    $type = function_exists('mime_content_type') ? mime_content_type($path) : false;
    header('Content-Type: ' . ($type ?: 'application/octet-stream'));
    header('Content-Length: ' . filesize($path));
    readfile($path);
    exit;
}

try {
    $db = new PDO(
        'mysql:host=' . DB_HOSTNAME . ';port=' . (defined('DB_PORT') ? DB_PORT : '3306') . ';dbname=' . DB_DATABASE . ';charset=utf8mb4',
        DB_USERNAME,
        DB_PASSWORD,
        [PDO::ATTR_ERRMODE => PDO::ERRMODE_EXCEPTION, PDO::MYSQL_ATTR_MULTI_STATEMENTS => false]
    );
    $db->exec('SET SESSION TRANSACTION READ ONLY');

    if ($action === 'query') {
        $sql = trim((string)($request['sql'] ?? ''));
        $sql = rtrim($sql, "; \t\r\n");
        if (!preg_match('/^(SELECT|SHOW)\b/i', $sql) || strpos($sql, ';') !== false) {
            reply(400, ['ok' => false, 'error' => 'Only one SELECT or SHOW statement is answered.']);
        }
        if (!empty($request['timeout'])) {
            set_time_limit((int)$request['timeout']);
        }

        // @name becomes ?, a list @ids becomes ?,?,? (NULL when empty); the values are bound in that order.
        $params = [];
        foreach ((is_array($request['params'] ?? null) ? $request['params'] : []) as $name => $value) {
            $params[ltrim((string)$name, '@')] = $value;
        }
        $values = [];
        $sql = preg_replace_callback('/@([A-Za-z_][A-Za-z0-9_]*)/', function ($match) use ($params, &$values) {
            if (!array_key_exists($match[1], $params)) {
                return $match[0];
            }
            $value = $params[$match[1]];
            if (!is_array($value)) {
                $values[] = $value;
                return '?';
            }
            if (!$value) {
                return 'NULL';
            }
            foreach ($value as $item) {
                $values[] = $item;
            }
            return implode(',', array_fill(0, count($value), '?'));
        }, $sql);

        $statement = $db->prepare($sql);
        foreach ($values as $index => $value) {
            $type = is_int($value) || is_bool($value) ? PDO::PARAM_INT : ($value === null ? PDO::PARAM_NULL : PDO::PARAM_STR);
            $statement->bindValue($index + 1, is_bool($value) ? (int)$value : $value, $type);
        }
        $statement->execute();
        $rows = array_map(function ($row) {
            return (object)$row;
        }, $statement->fetchAll(PDO::FETCH_ASSOC));
        reply(200, ['ok' => true, 'rows' => $rows]);
    }

    $tables = $db->prepare('SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE ?');
    $tables->execute([addcslashes(DB_PREFIX, '\\_%') . '%']);
    $index = is_file(__DIR__ . '/index.php') ? (string)file_get_contents(__DIR__ . '/index.php') : '';
    reply(200, [
        'ok' => true,
        'storeVersion' => preg_match("/define\\(\\s*'VERSION'\\s*,\\s*'([^']*)'/", $index, $version) ? $version[1] : null,
        'system' => $db->getAttribute(PDO::ATTR_SERVER_VERSION),
        'php' => PHP_VERSION,
        'database' => DB_DATABASE,
        'prefix' => DB_PREFIX,
        'image' => DIR_IMAGE,
        'download' => DIR_DOWNLOAD,
        'tables' => (int)$tables->fetchColumn(),
        'ssl' => !empty($_SERVER['HTTPS']) && $_SERVER['HTTPS'] !== 'off'
    ]);
} catch (PDOException $exception) {
    reply(500, ['ok' => false, 'error' => $exception->getMessage(), 'code' => (int)($exception->errorInfo[1] ?? $exception->getCode())]);
}
