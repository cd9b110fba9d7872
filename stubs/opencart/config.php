<?php
// Stands in for an OpenCart 3.0 shop's config.php (the catalog one): the constants the bridge script beside it reads.
// DIR
define('DIR_SYSTEM', __DIR__ . '/system/');
define('DIR_IMAGE', __DIR__ . '/image/');
define('DIR_STORAGE', DIR_SYSTEM . 'storage/');
define('DIR_DOWNLOAD', DIR_STORAGE . 'download/');

// DB
define('DB_HOSTNAME', '127.0.0.1');
define('DB_USERNAME', 'nop');
define('DB_PASSWORD', 'nop');
define('DB_DATABASE', 'opencart');
define('DB_PORT', '3306');
define('DB_PREFIX', 'oc_');
